/// <summary>
/// Guest capsule config: reuses the crew capsule config but reports itself as a guest capsule and
/// uses the guest block look.
/// </summary>
[System.Serializable]
public class GuestCapsuleConfig : CrewCapsuleConfig
{
    public GuestCapsuleConfig()
    {
        specialBlockType = PlayerBlock.BlockType.GUEST_CAPSULE;
    }

    public override bool IsGuestCapsule()
    {
        return true;
    }

    public override BlockLook GetLook()
    {
        return GameMaterialTypesLookup.Instance.crewCapsuleMat.guestBlockLook;
    }
}
