/*
 * Builds and holds the developer cell menus. Init creates shared layout settings and one
 * CellNodeMenu per CellNodeMenuType, kept in a dictionary, then builds the wave submenu with its
 * selectors and sliders and makes the main menu the viewer's start menu. Each button for a wave
 * population or wave settings data block stores that block's persistent ID, retitles the matching
 * selector and sends the viewer back to the wave menu. Other code fetches menus through
 * GetCellNodeMenu, which only works after Init.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebellion.Utilities.Dev;
using GameData;

namespace Rebellion.Utilities.DevCellMenus;

public class MainDevMenu
{

    private CellNodeMenu m_devMenu;
    private CellNodeMenu m_spawnEnemyWaveMenu;
    private CellNodeMenu m_selectWaveSettingsMenu;
    private CellNodeMenu m_selectWavePopulationMenu;

    private CellNode m_spawnEnemyWaveSettingsNode;
    private CellNode m_spawnEnemyWavePopulationNode;

    private CellNodeMenu m_spawnEnemiesMenu;

    private CellNode m_spawnWaveAreaDistanceNode;
    private CellNode m_spawnWaveDelayNode;

    private CellNodeBuildSettings m_mainSettings;

    /// <summary>
    /// Both stay 0 until a selection button runs; DeveloperCommandManager treats 0 as nothing
    /// chosen.
    /// </summary>
    public uint WavePopulationID;
    public uint WaveSettingsID;

    /// <summary>
    /// Created in Init, so AddCellNodeMenu and GetCellNodeMenu fail with a null reference if called
    /// before it.
    /// </summary>
    private Dictionary<CellNodeMenuType, CellNodeMenu> m_cellMenus;

    private void CreateMainSettings()
    {
        // Computed once, with the left edge at 40% of the screen width at Init time, e.g. 768 on a
        // 1920-wide screen.
        var rect = new Rect(Screen.width*.4f, 100f, 750f, 800f);
        // Nodes start 25 right of and 20 below the area's corner, e.g. (793, 120) on a 1920-wide
        // screen.
        m_mainSettings = new CellNodeBuildSettings()
        {
            ViewAreaRect = rect,
            Node_Height = 50f,
            Node_Width = 700f,
            Node_Vertical_Step = 100f,
            Node_Horizontal_Step = 20f,
            StartingPosition = new Vector2(rect.x + 25f, rect.y + 20f),
        };
    }
    private void CreateMainDevMenu()
    {
        m_devMenu = new CellNodeMenu("Debug Menu");
        m_devMenu.Setup(m_mainSettings);

        AddCellNodeMenu(CellNodeMenuType.Main, m_devMenu);
    }

    /// <summary>
    /// Replaces any menu already stored for the type instead of throwing, as Dictionary.Add would
    /// on a duplicate key.
    /// </summary>
    public void AddCellNodeMenu(CellNodeMenuType type, CellNodeMenu nodeMenu)
    {
        if (m_cellMenus.ContainsKey(type))
        {
            m_cellMenus[type] = nodeMenu;
            return;
        }

        m_cellMenus.Add(type, nodeMenu);
    }

    private void CreateSpawnEnemyWaveMenu()
    {
        m_spawnEnemyWaveMenu = new CellNodeMenu("Spawn Enemy Wave Menu");
        m_spawnEnemyWaveMenu.Setup(m_mainSettings);

        AddCellNodeMenu(CellNodeMenuType.SpawnEnemyWave, m_spawnEnemyWaveMenu);
    }

    private void CreateSelectWaveSettingsMenu()
    {
        m_selectWaveSettingsMenu = new CellNodeMenu("Select Wave Settings");
        m_selectWaveSettingsMenu.Setup(m_mainSettings);

        AddCellNodeMenu(CellNodeMenuType.SelectWaveSettings, m_selectWaveSettingsMenu);
    }

    private void CreateSelectWavePopulationMenu()
    {
        m_selectWavePopulationMenu = new CellNodeMenu("Select Wave Population");
        m_selectWavePopulationMenu.Setup(m_mainSettings);

        AddCellNodeMenu(CellNodeMenuType.SelectWavePopulation, m_selectWavePopulationMenu);
    }

    private void CreateSpawnEnemiesMenu()
    {
        m_spawnEnemiesMenu = new CellNodeMenu("Spawn Enemy On CrossHair");
        m_spawnEnemiesMenu.Setup(m_mainSettings);

        AddCellNodeMenu(CellNodeMenuType.SpawnEnemies, m_spawnEnemiesMenu);
    }

    public void Init()
    {
        m_cellMenus = new();
        // Must come before the Create calls, because each of them passes m_mainSettings to Setup.
        CreateMainSettings();

        CreateMainDevMenu();
        CreateSpawnEnemyWaveMenu();
        CreateSelectWavePopulationMenu();
        CreateSelectWaveSettingsMenu();
        CreateSpawnEnemiesMenu();

        // Both titles start at 0 None to match the IDs' starting value, until a selection button
        // retitles them.
        m_spawnEnemyWaveSettingsNode = new CellNodeChildMenu()
        {
            Name = "SelectWaveSettings",
            Title = "Settings : 0 None",
            ChildMenu = m_selectWaveSettingsMenu,
        };

        m_spawnEnemyWavePopulationNode = new CellNodeChildMenu()
        {
            Name = "SelectWavePopulation",
            Title = "Population : 0 None",
            ChildMenu = m_selectWavePopulationMenu
        };

        m_spawnEnemyWaveMenu.AddCellNode(m_spawnEnemyWaveSettingsNode);
        m_spawnEnemyWaveMenu.AddCellNode(m_spawnEnemyWavePopulationNode);

        // Both sliders span 0 to 200. DeveloperCommandManager finds them through their Name
        // values.
        m_spawnWaveAreaDistanceNode = new CellNodeSlider()
        {
            Title = "Area Distance",
            Name = "AreaDistance",
            Max_Value = 200f,
            Min_Value = 0f,
        };

        m_spawnWaveDelayNode = new CellNodeSlider()
        {
            Name = "SpawnDelay",
            Title = "SpawnDelay",
            Max_Value = 200f,
            Min_Value = 0f,
        };

        m_spawnEnemyWaveMenu.AddCellNode(m_spawnWaveAreaDistanceNode);
        m_spawnEnemyWaveMenu.AddCellNode(m_spawnWaveDelayNode);

        m_devMenu.AddCellNode(new CellNodeChildMenu()
        {
            Name = "SpawnEnemyWaveMenu",
            Title = "Spawn Enemy Wave",
            ChildMenu = m_spawnEnemyWaveMenu
        });

        m_devMenu.AddCellNode(new CellNodeChildMenu()
        {
            Name = "SpawnEnemies",
            Title = "Spawn Enemies",
            ChildMenu = m_spawnEnemiesMenu
        });

        // Each lambda captures its own loop block, so each button stores that block's ID and
        // returns the viewer to the wave menu.
        foreach (var block in SurvivalWavePopulationDataBlock.GetAllBlocks())
        {
            m_selectWavePopulationMenu.AddCellNode(new CellNodeButton()
            {
                Name = block.name,
                Title = block.persistentID + " : " + block.name,
                OnButtonAction = () =>
                {
                    WavePopulationID = block.persistentID;
                    m_spawnEnemyWavePopulationNode.Title = "Population : " + block.persistentID + " " + block.name;
                    CellMenuViewer.SetIncomingMenuChange(m_spawnEnemyWaveMenu);
                }
            });
        }

        foreach(var block in SurvivalWaveSettingsDataBlock.GetAllBlocks()) 
        {
            m_selectWaveSettingsMenu.AddCellNode(new CellNodeButton()
            {
                Name = block.name,
                Title = block.persistentID + " : " + block.name,
                OnButtonAction = () =>
                {
                    m_spawnEnemyWaveSettingsNode.Title = "Settings : " + block.persistentID + " " + block.name;
                    WaveSettingsID = block.persistentID;
                    CellMenuViewer.SetIncomingMenuChange(m_spawnEnemyWaveMenu);
                }
            });
        }

        CellMenuViewer.SetStartingMenu(m_devMenu);

    }

    /// <summary>
    /// Returns null for a type that was never added.
    /// </summary>
    public CellNodeMenu GetCellNodeMenu(CellNodeMenuType type)
    {
        if (m_cellMenus.ContainsKey(type))
        {
            return m_cellMenus[type];
        }

        return null;
    }

}
