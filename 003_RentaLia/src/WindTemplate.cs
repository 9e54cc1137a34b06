/*
 * Asset holding a wind strength setting; the per-level struct turns three 0–1 values into a wind
 * vector by tilting and turning its main direction, then scaling by strength.
 */
using UnityEngine;

public class WindTemplate : ScriptableObject
{
    [System.Serializable]
    public struct WindDefinitionPerLevel
    {
        public Vector3 mainDirection;
        public Vector2 range;
        public float windAngleX;

        public Vector3 GetWindDirection(WindTemplate.WindDefinition windDef, float xT, float yT, float strengthT)
        {
            Vector3 dir = mainDirection;

            if (mainDirection.magnitude == 0) dir = Vector3.right;

            // Maps xT 0..1 to -range.x..range.x degrees; range.x 10 with xT 0.75 gives 5.
            float x = (-range.x + (range.x * 2) * xT);
            float y = (-range.y + (range.y * 2) * yT);
            // Spread is ±strengthRange around windStrenth; strengthT 0.5 gives exactly
            // windStrenth.
            float strength = windDef.windStrenth + (windDef.strengthRange * 2 * strengthT - windDef.strengthRange);
            // Tilts around the horizontal axis perpendicular to dir, then turns around world up.
            Quaternion rotCW = Quaternion.AngleAxis(-y, Vector3.Cross(Vector3.up, dir));
            dir = rotCW * dir;
            dir = Quaternion.Euler(0, x, 0) * dir;
            return dir * strength;
        }

        public Vector3 GetRandomWind(WindTemplate.WindDefinition windDef)
        {
            return GetWindDirection(windDef, Random.value, Random.value, Random.value);
        }

        public void SetWindAngleX(float ang)
        {
            windAngleX = ang;
            // Degrees in the XZ plane: 0 gives +X, 90 gives +Z.
            mainDirection = new Vector3(Mathf.Cos(ang * Mathf.Deg2Rad), 0, Mathf.Sin(ang * Mathf.Deg2Rad));
        }
    }

    [System.Serializable]
    public struct WindDefinition
    {
        public float windStrenth;
        public float strengthRange;
        [LocalizedTerm] public string DisplayLabel;

    }

    public WindTemplate.WindDefinition windDefinition;
}
