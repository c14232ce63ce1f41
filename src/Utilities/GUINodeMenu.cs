/*
 * Draws and drives a keyboard text menu. GUINodeMenuController.Update toggles the menu with Home
 * and uses the arrow keys to move the selection, enter a child menu, run a node's Action, or go
 * back. UpdateGUI lists the current menu's node names, highlighting the selected node. The host
 * must call Update each frame and UpdateGUI each GUI pass, after Setup has supplied a first menu.
 * A parent link is set when a child menu is entered, so Left returns to whichever menu opened it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion.Utilities
{
    /// <summary>
    /// When HasChildNodes is true, Right opens ChildMenu, which must then be set. Otherwise Right
    /// runs Action if there is one.
    /// </summary>
    public class GUINode
    {
        public string Name;
        public bool HasChildNodes;
        public GUINodeMenu ChildMenu;
        public Action Action;
        public int Index;
    }

    public class GUINodeMenu
    {
        public GUINodeMenu ParentMenu;
        public void AddNode(GUINode node)
        {
            // Index is the node's position in Nodes at the moment AddNode appended it.
            node.Index = Nodes.Count;
            Nodes.Add(node);
        }
        public List<GUINode> Nodes = new List<GUINode>();
    }

    public class GUINodeMenuController
    {
        private GUINodeMenu m_currentMenu;
        private GUINodeMenu m_firstMenu;
        private GUINode m_selectedNode;

        private GUIStyle m_style;
        private GUIStyle m_selectedStyle;

        private bool m_hasMenu = false;

        public GUINodeMenuController()
        {
            m_style = new GUIStyle();
            m_style.fontSize = 15;
            m_style.normal.textColor = Color.white;
            m_selectedStyle = new GUIStyle();
            m_selectedStyle.fontSize = 16;
            m_selectedStyle.normal.textColor = Color.yellow;
        }

        public void Setup(GUINodeMenu firstMenu)
        {
            m_firstMenu = firstMenu;
        }

        /// <summary>
        /// Opening always restarts at the first menu. m_selectedNode is kept across toggles.
        /// </summary>
        public void Toggle()
        {
            m_hasMenu = !m_hasMenu;

            if (m_hasMenu)
            {
                m_currentMenu = m_firstMenu;
            }
        }

        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.Home))
            {
                Toggle();
            }
            if (!m_hasMenu) return;
            var arrowDown = Input.GetKeyDown(KeyCode.DownArrow);
            var arrowUp = Input.GetKeyDown(KeyCode.UpArrow);
            var arrowRight = Input.GetKeyDown(KeyCode.RightArrow);
            var arrowLeft = Input.GetKeyDown(KeyCode.LeftArrow);
            // Only one key acts per Update, checked in the order Up, Down, Right, Left.
            if(arrowDown || arrowUp || arrowLeft || arrowRight)
            {
                // Gives -1 when nothing in this menu is selected yet, so Down selects the first node
                // and Up wraps to the last.
                var initialIndex = m_currentMenu.Nodes.IndexOf(m_selectedNode);
                if (arrowUp)
                {
                    // Example with three nodes: index 0 becomes -1 and wraps to the node at index
                    // 2. From no selection (-1), Up also lands on the last node.
                    initialIndex--;
                    if (initialIndex < 0)
                    {
                        m_selectedNode = m_currentMenu.Nodes[m_currentMenu.Nodes.Count - 1];
                        return;
                    }
                    m_selectedNode = m_currentMenu.Nodes[initialIndex];
                }
                else if (arrowDown)
                {
                    initialIndex++;
                    // From index 2 of three nodes, Down gives 3, which wraps to index 0.
                    if (initialIndex > m_currentMenu.Nodes.Count - 1)
                    {
                        m_selectedNode = m_currentMenu.Nodes[0];
                        return;
                    }
                    m_selectedNode = m_currentMenu.Nodes[initialIndex];
                }
                else if (arrowRight)
                {
                    // Only a node of the current menu opens or runs; the node that opened this menu
                    // stays selected but belongs to its parent.
                    if (initialIndex >= 0)
                    {
                        if (m_selectedNode.HasChildNodes)
                        {
                            m_selectedNode.ChildMenu.ParentMenu = m_currentMenu;
                            m_currentMenu = m_selectedNode.ChildMenu;
                            return;
                        }
                        else if(m_selectedNode.Action != null)
                        {
                            m_selectedNode.Action.Invoke();
                            return;
                        }
                    }
                }
                else if (arrowLeft)
                {
                    // At the first menu the parent is null and Left does nothing. Going back
                    // leaves the child's node selected, so the next Up or Down starts from -1.
                    if(m_currentMenu.ParentMenu != null)
                    {
                        m_currentMenu = m_currentMenu.ParentMenu;
                    }
                }
            }
        }

        public void UpdateGUI()
        {
            if (!m_hasMenu) return;

            // Rows start at y 50 and are 25 units apart, so the third node's label sits at y 100.
            var startingY = 50f;
            for(int i=0;i<m_currentMenu.Nodes.Count;i++)
            {
                var gNode = m_currentMenu.Nodes[i];
                var style = gNode == m_selectedNode ? m_selectedStyle : m_style;
                GUI.Label(new Rect(20f, startingY, 5000f, 50f),gNode.Name,style);
                startingY += 25f;
            }
        }
    }
}
