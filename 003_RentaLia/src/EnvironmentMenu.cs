/*
 * Menu that lists the configured player blocks and passes each selection to the stats panel.
 * Passing the string "cheat" as a parameter turns on cheats for every stat widget under the menu.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class EnvironmentMenu : MenuState, IMenuListListener
{
    public BlockList blocksTabs;
    public BlockStatsPanel statsPanel;

    [UniqueIDRefFilter(typeof(PlayerBlock))]
    public List<UniqueIDRef> playerBlocksRefs;

    private List<PlayerBlock> playerBlocks;
    private bool cheat = false;
    /// <summary>
    /// Turns the references into blocks, dropping any that fail to resolve. If parameters is null,
    /// the earlier cheat value is kept.
    /// </summary>
    protected override void InitMenu(params object[] parameters)
    {
        playerBlocks = PlayerBlock.GetBlocks(playerBlocksRefs);

        if (parameters != null)
        {
            cheat = false;
            foreach (object o in parameters)
            {
                if (o.GetType() == typeof(string) && (string)o == "cheat")
                {
                    cheat = true;
                }
            }
        }

        if(cheat)
        {
            // Without the includeInactive argument, only widgets that are active are found here.
            var stats = GetComponentsInChildren<StatWidget>();
            foreach(var stat in stats)
            {
                stat.CheatsOn();
            }
        }
    }
    protected override void StartMenu()
    {
        blocksTabs.Init(playerBlocks);
        // Shows the first block, so at least one reference has to resolve.
        statsPanel.Init(playerBlocks[0]);
    }

    public void SelectMenuListItem(object data)
    {
        // Compares exact types: any item that is not exactly a WindResistance is cast to
        // PlayerBlock.
        if(data.GetType() == typeof(WindResistance))
        {
            statsPanel.InitWind((WindResistance)data);
        }
        else
        {
            statsPanel.Init((PlayerBlock)data);
        }
    }
}
