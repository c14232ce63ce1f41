/*
 * Tests the debug menus. CellNodeMenu stacks nodes from a start position at a fixed step, grows
 * its full area to fit them, and finds nodes by id or name. GUINodeMenuController moves a
 * selection with the arrow keys, runs or opens the selected node, and is shown or hidden with
 * Home. The controller is driven by a throwaway MonoBehaviour so the engine loop calls its update
 * and GUI methods each frame.
 */
using Rebellion.Utilities;
using Rebellion.Utilities.Dev;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests;

public class MenuRuleTests
{
    public MenuRuleTests() => TestGame.Start();

    static CellNodeMenu MenuWithNodes(int count)
    {
        var menu = new CellNodeMenu("Probe");
        // Start (110, 120) lies 10 and 20 inside the view area; nodes are 200 by 50 and stacked
        // 100 apart.
        menu.Setup(new CellNodeBuildSettings()
        {
            ViewAreaRect = new Rect(100f, 100f, 300f, 250f),
            Node_Width = 200f,
            Node_Height = 50f,
            Node_Vertical_Step = 100f,
            Node_Horizontal_Step = 20f,
            StartingPosition = new Vector2(110f, 120f),
        });
        for (int i = 0; i < count; i++) menu.AddCellNode(new CellNodeLabel() { Name = "n" + i });
        return menu;
    }

    [Fact]
    public void CellNodeMenuPlacesNodesStepByStepAndGrowsTheFullAreaOnlyPastItsEdge()
    {
        var menu = MenuWithNodes(1);
        // 230 by 170 equals the start offset (10, 20), plus one node (200, 50), plus one step each
        // way (20, 100). With three nodes the last one ends at 370, which is 270 below the area
        // top, plus the 100 step, giving 370.
        Assert.Equal(new Rect(100f, 100f, 230f, 170f), menu.FullArea);
        menu.AddCellNode(new CellNodeLabel() { Name = "n1" });
        menu.AddCellNode(new CellNodeLabel() { Name = "n2" });

        Assert.Equal(new[] { new Vector2(110f, 120f), new Vector2(110f, 220f), new Vector2(110f, 320f) }, menu.Nodes.Select(n => n.Position));
        Assert.Equal(new Rect(100f, 100f, 230f, 370f), menu.FullArea);
    }

    [Fact]
    public void CellNodeMenuFindsNodesByIdAndNameAndKeepsTheFirstOfARepeatedName()
    {
        var menu = MenuWithNodes(2);
        // Ids start at 1 in the order nodes are added, so 0 and any id past the last node return
        // null.
        Assert.Same(menu.Nodes[0], menu.GetCellNode(1u));
        Assert.Same(menu.Nodes[1], menu.GetCellNode("n1"));
        Assert.Null(menu.GetCellNode(0u));
        Assert.Null(menu.GetCellNode(3u));
        Assert.Null(menu.GetCellNode(""));
        Assert.Null(menu.GetCellNode("n9"));

        var repeated = new CellNodeLabel() { Name = "n1" };
        menu.AddCellNode(repeated);
        // A repeated name still gets its own id, but lookup by name keeps returning the first node
        // with that name.
        Assert.Same(repeated, menu.GetCellNode(3u));
        Assert.Same(menu.Nodes[1], menu.GetCellNode("n1"));
    }

    /// <summary>
    /// Forwards the engine's Update and OnGUI to the controller, which has no loop of its own.
    /// </summary>
    private class ControllerHost : MonoBehaviour
    {
        public GUINodeMenuController Controller;
        void Update() => Controller.Update();
        void OnGUI() => Controller.UpdateGUI();
    }

    static List<string> Press(KeyCode key)
    {
        EngineLoop.PressKey(key);
        EngineLoop.RunFrame();
        // Only labels drawn at x = 20 are collected, which picks out the menu rows from other GUI
        // output.
        return GUI.Drawn.Where(c => c.Rect.x == 20f).Select(c => c.Text).ToList();
    }

    [Fact]
    public void GUINodeMenuControllerMovesWrapsOpensAndReturns()
    {
        var ran = new List<string>();
        GUINode Node(string name) => new GUINode() { Name = name, Action = () => ran.Add(name) };
        var child = new GUINodeMenu();
        child.AddNode(Node("c"));
        var root = new GUINodeMenu();
        root.AddNode(Node("a"));
        var sub = Node("sub");
        sub.HasChildNodes = true;
        sub.ChildMenu = child;
        root.AddNode(sub);
        root.AddNode(Node("b"));
        var controller = new GUINodeMenuController();
        controller.Setup(root);
        var host = new GameObject().AddComponent<ControllerHost>();
        host.Controller = controller;

        // Keys do nothing while the menu is hidden; Home shows the three root rows.
        Assert.Empty(Press(KeyCode.DownArrow));
        Assert.Equal(new[] { "a", "sub", "b" }, Press(KeyCode.Home));
        // Up and Down wrap around the three rows, so the three Right presses run a, then b, then a
        // again.
        foreach (var key in new[] { KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.RightArrow })
            Press(key);
        Assert.Equal(new[] { "a", "b", "a" }, ran);

        Press(KeyCode.DownArrow);
        // Right on sub opens the child menu instead of running anything; Left returns to the root,
        // and ran stays at three entries.
        Assert.Equal(new[] { "c" }, Press(KeyCode.RightArrow));
        Assert.Equal(new[] { "c" }, Press(KeyCode.RightArrow));
        Assert.Equal(new[] { "a", "sub", "b" }, Press(KeyCode.LeftArrow));
        Assert.Equal(3, ran.Count);
        // A second Home hides the menu again.
        Assert.Empty(Press(KeyCode.Home));
        UnityEngine.Object.Destroy(host.gameObject);
    }
}
