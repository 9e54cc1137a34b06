/*
 * Empty Unity PropertyAttribute, usable as a marker on serialized fields.
 */
using UnityEngine;

public class UniqueIdentifierAttribute : PropertyAttribute
{
}
