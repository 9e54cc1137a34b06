using UnityEngine;

[DLCGroupByType]
public class DataGameModeBreakBox : DataGameMode
{
    /// <summary>
    /// The rewards screen (UIBreakBoxRewards) shown over the HUD when the boxes are collected.
    /// </summary>
    public UniqueIDRef VictoryHUDMenu;
}
