/// <summary>
/// Adds to the base acquisition check that the player must not already hold this item.
/// </summary>
public class EnergyInventroyRequirements : InventoryItemRequirements
{
    public override bool AcqusitionRequirementsMet()
    {
        return base.AcqusitionRequirementsMet() && PlayerInventory.Instance.HasItem(this.gameObject) == false;
    }
}
