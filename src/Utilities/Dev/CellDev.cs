/*
 * Builds and draws keyboard-and-mouse IMGUI menus. CellNodeMenu places fixed-size nodes in a
 * column or row, stepping from a starting position, and grows a scrollable content rect as each
 * node is added. CellNode subclasses draw a button, label, slider, text field, grid, or link to
 * another menu. CellMenuViewer holds one static current menu. A switch requested while drawing is
 * queued and applied at the start of the next OnGUI call, so the menu being drawn finishes its
 * pass first. Setup must run on a menu before nodes are added to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rebellion.Utilities.Dev
{ 
	/// <summary>
	/// Layout cursor plus the bounds of the most recently placed node. DetermineCorners fills the
	/// corner and edge fields; Setup fills the view limits.
	/// </summary>
	public class CellBuildState
	{
		public Vector2 UpperLeftCorner;
		public Vector2 UpperRightCorner;
		public Vector2 BottomLeftCorner;
		public Vector2 BottomRightCorner;

		public float Bottom;
		public float Top;
		public float Left;
		public float Right;

		public Vector2 LastBuildPosition;
		public float ViewAreaBottomLimit;
		public float ViewAreaRightLimit;
	}


	public static class CellMenuViewer
    {
        static CellNodeMenu m_currentMenu;

        static CellNodeMenu m_incomingMenu;

		/// <summary>
		/// The menu Toggle returns to when the viewer is closed, so the next opening starts at the
		/// root.
		/// </summary>
		static CellNodeMenu m_startingMenu;

        /// <summary>
        /// Separate from m_incomingMenu so that a queued switch to null can be told apart from no
        /// request.
        /// </summary>
        static bool m_incomingMenuActive;

		/// <summary>
		/// The input focus state saved when the viewer opens and written back when it closes.
		/// </summary>
		public static eFocusState LastFocusState;
		public static bool Enabled;

        /// <summary>
        /// Only the last request before the next OnGUI takes effect. Queuing null leaves nothing
        /// drawn.
        /// </summary>
        public static void SetIncomingMenuChange(CellNodeMenu menu)
        {
            m_incomingMenu = menu;
            m_incomingMenuActive = true;
        }

		/// <summary>
		/// Setting both fields makes the menu visible at once and also records it as the menu
		/// Toggle returns to.
		/// </summary>
		public static void SetStartingMenu(CellNodeMenu menu) 
		{
			m_startingMenu = menu;
			m_currentMenu = menu;
		}

        private static void UpdateCurrentMenu()
        {
            if (m_incomingMenuActive)
            {
                m_incomingMenuActive = false;
                m_currentMenu = m_incomingMenu;
                m_incomingMenu = null;
            }
        }

        /// <summary>
        /// Applies any pending switch first, then draws only when enabled and a menu is set.
        /// </summary>
        public static void OnGUI()
        {
            UpdateCurrentMenu();
            if (Enabled && m_currentMenu != null)
            {
                m_currentMenu.OnGUI();
            }
        }

        /// <summary>
        /// Opening frees and shows the cursor, saves the InputMapper focus state, and takes focus
        /// from the player. Closing restores the saved state and queues the starting menu.
        /// </summary>
        public static void Toggle()
        {
            Enabled = !Enabled;
			Cursor.visible = Enabled;
			Cursor.lockState = Enabled ? CursorLockMode.None : CursorLockMode.Locked;

			// While the menu is open, the default eFocusState is written to InputMapper.
			eFocusState state = default(eFocusState);

			if (Enabled)
			{
				LastFocusState = InputMapper.Current.m_currentState;
			}
			else
			{
				state = LastFocusState;
				SetIncomingMenuChange(m_startingMenu);
			}
			
			InputMapper.Current.m_currentState = state;
			InputMapper.Current.m_mouseLocked = !Enabled;
			InputMapper.Current.m_playerHasFocus = !Enabled;
		}
    }

    /// <summary>
    /// Base for every menu entry. When the node is added, the owning menu overwrites its Position
    /// and Size and gives it an ID, so values set by the caller for these are lost.
    /// </summary>
    public class CellNode
    {
		public uint ID;
        public string Name;
		public string Title;
		public string Description;
        public CellNodeMenu AttachedToMenu;
        public Vector2 Position;
		public Vector2 Size;

		/// <summary>
		/// Rebuilt on every access from Position and Size, so it always reflects the latest layout.
		/// </summary>
		public Rect Rect
		{
			get
			{
				return new Rect(Position, Size);
			}
		}

		/// <summary>
		/// For example, Position.x 10 with Size.x 200 gives 210. The menu uses this far edge to
		/// grow its content area.
		/// </summary>
		public float GetAtmostRight()
		{
			return Position.x + Size.x;
		}

		public float GetAtmostBottom()
		{
			return Position.y + Size.y;
		}

		public CellNodeMenu ParentMenu;
		protected GUIStyle m_style;

		private bool m_styleInited = false;

		/// <summary>
		/// Runs lazily from Display rather than in a constructor, because subclasses read GUI.skin,
		/// which Unity allows only during OnGUI.
		/// </summary>
		public virtual void CreateStyle()
        {
            m_style = new GUIStyle();
            m_style.normal.textColor = Color.white;
        }

        public void InitStyle()
        {
			// The flag makes style creation happen once per node, on its first draw.
			if(!m_styleInited)
            {
				m_styleInited = true;
                CreateStyle();
            }
        }

        public void Display()
        {
            InitStyle();
            DisplayNode();
        }

		bool HasDescription => !string.IsNullOrEmpty(Description);

        protected virtual void DisplayNode()
        {
           
        }

		private void DisplayToolTip()
		{
			if (!HasDescription)
				return;

			GUI.Label(new Rect(Rect.x,Rect.y + 20f ,Rect.width,Rect.height),GUI.tooltip);
		}
    }

	/// <summary>
	/// Node_Width and Node_Height set the size of every node. The steps are the distance between
	/// successive node origins: 250 across and 100 down by default. StartingPosition is the first
	/// node's origin inside the scroll content.
	/// </summary>
	public class CellNodeBuildSettings
	{
		public float Node_Width;
		public float Node_Height;
		public float Node_Horizontal_Step = 250;
		public float Node_Vertical_Step = 100;
		public Rect ViewAreaRect;
		public Vector2 StartingPosition;
	}

	/// <summary>
	/// Holds the edited value, which the subclass's draw call writes back on every GUI pass.
	/// </summary>
	public class CellNodeValue<T> : CellNode
	{
		public T Val;
	}

	public class CellNodeButton : CellNode
	{		
		public Action OnButtonAction;

		public override void CreateStyle()
		{
			m_style = new GUIStyle(GUI.skin.button);
			m_style.alignment = TextAnchor.MiddleCenter;
			m_style.fontStyle = FontStyle.Normal;
			m_style.fontSize = 15;
			m_style.normal.textColor = Color.white;
		}

        protected override void DisplayNode()
        {
			// Description goes in the GUIContent tooltip slot. The action runs in the same OnGUI
			// call as the click.
			if(GUI.Button(Rect,new GUIContent(Title,null,Description),m_style))
            {
                if(OnButtonAction != null)
                {
					OnButtonAction();
                }
            }			
        }
    }

	public class CellNodeChildMenu : CellNode
	{		
		public CellNodeMenu ChildMenu;

		public override void CreateStyle()
		{
			m_style = new GUIStyle(GUI.skin.button);
			m_style.alignment = TextAnchor.MiddleCenter;
			m_style.fontStyle = FontStyle.Normal;
			m_style.fontSize = 15;
			m_style.normal.textColor = Color.green;
		}

		protected override void DisplayNode()
		{
			if (GUI.Button(Rect, new GUIContent(Title, null, Description), m_style))
			{
				// Queued rather than applied, so the current menu completes this draw before the
				// child replaces it.
				CellMenuViewer.SetIncomingMenuChange(ChildMenu);
			}
		}
	}
	
    public class CellNodeGrid : CellNodeValue<uint>
    {
        public string[] Texts;
        public int Selected;

        protected override void DisplayNode()
        {
            // Selected is an index into Texts. Using Texts.Length as the column count lays every
            // option out in one row.
            Selected = GUI.SelectionGrid(Rect, Selected, Texts,Texts.Length);
        }
    }

    public class CellNodeLabel : CellNode
	{
		public override void CreateStyle()
		{
			m_style = new GUIStyle(GUI.skin.label);
			m_style.alignment = TextAnchor.MiddleCenter;
			m_style.normal.textColor = Color.magenta;
			m_style.fontSize = 20;			
		}

		protected override void DisplayNode()
        {
			GUI.Label(Rect,Title,m_style);
        }
	}

    public class CellNodeSlider : CellNodeValue<float>
    {
        public float Max_Value;
        public float Min_Value;

		public override void CreateStyle()
		{
			m_style = new GUIStyle(GUI.skin.label);
			m_style.normal.textColor = Color.yellow;
			m_style.alignment = TextAnchor.UpperCenter;
			m_style.fontSize = 20;
		}

		protected override void DisplayNode()
        {
			// The label sits 40 units above the slider and shows the live value next to the title.
			GUI.Label(new Rect(Rect.x, Rect.y - 40f, Rect.width, Rect.height * 0.5f),new GUIContent(Title + " : " + Val.ToString(),null,Description),m_style);

            // HorizontalSlider keeps the result between Min_Value and Max_Value.
            Val = GUI.HorizontalSlider(Rect,Val, Min_Value, Max_Value);
        }
    }

    public class CellNodeText : CellNodeValue<string>
    {
		GUIStyle m_labelStyle;

        public override void CreateStyle()
        {
            m_style = new GUIStyle(GUI.skin.textField);
            m_style.normal.textColor = Color.white;

			m_labelStyle = new GUIStyle(GUI.skin.label);
			m_labelStyle.normal.textColor = Color.white;
        }

        protected override void DisplayNode()
        {
			// The title label sits 20 units above the text field.
			GUI.Label(new Rect(Rect.x, Rect.y - 20f, Rect.width, Rect.height * 0.5f),new GUIContent(Title, null, Description),m_labelStyle);

			Val = GUI.TextField(Rect, Val, m_style);
        }
    }

    /// <summary>
    /// A scrollable page of nodes with its own layout cursor. Nodes can be found by ID or by name.
    /// </summary>
    public class CellNodeMenu
    {
		/// <summary>
		/// Incremented before use, so IDs start at 1 and 0 can mean no node in GetCellNode.
		/// </summary>
		private uint m_lastNodeID;
		private Dictionary<uint, CellNode> m_cellNodeByID;
		private Dictionary<string, CellNode> m_cellNodeByName;

        public List<CellNode> Nodes;

        public Rect FullArea;
        public Rect ViewArea;

        /// <summary>
        /// Lets the first node land exactly on StartingPosition instead of one step past it.
        /// </summary>
        private bool m_firstBuild = true;
        private Vector2 m_scrollPos;

        string m_menuName;

        GUIStyle m_menuStyle;

		CellNodeBuildDirection m_buildDirection;

		CellBuildState m_currentState;
		CellNodeBuildSettings m_buildSettings;

		public CellNodeMenu(string name)
        {
            m_menuName = name;
        }

        /// <summary>
        /// FullArea starts at the view's origin with zero size and only grows as nodes are added.
        /// Calling Setup again discards all nodes and resets the direction to Down.
        /// </summary>
        public void Setup(CellNodeBuildSettings settings)
        {
			ViewArea = settings.ViewAreaRect;

			Nodes = new List<CellNode>();
            m_buildDirection = CellNodeBuildDirection.Down;

            m_cellNodeByID = new Dictionary<uint, CellNode>();
            m_cellNodeByName = new Dictionary<string, CellNode>();

		
            FullArea = new Rect(ViewArea.x, ViewArea.y, 0, 0);

            m_currentState = new CellBuildState();
            m_currentState.LastBuildPosition = settings.StartingPosition;
           
            m_currentState.ViewAreaBottomLimit = settings.ViewAreaRect.y + settings.ViewAreaRect.height;
            m_currentState.ViewAreaRightLimit = settings.ViewAreaRect.x + settings.ViewAreaRect.width;

			m_buildSettings = settings;
        }

        public Vector2 GetLastBuildPosition()
        {
			return m_currentState.LastBuildPosition;
        }

        /// <summary>
        /// The next node is placed one step past this point in the current direction. If no node
        /// has been placed yet, the next node lands on the point itself.
        /// </summary>
        public void SetNewBuildPosition(Vector2 newPos)
        {
			m_currentState.LastBuildPosition = newPos;
        }

        /// <summary>
        /// Affects only nodes added afterwards; nodes already placed keep their positions.
        /// </summary>
        public void SetDirection(CellNodeBuildDirection newDirection)
        {
            m_buildDirection = newDirection;
        }

        private void InitStyles()
        {
            if (m_menuStyle != null)
                return;

            m_menuStyle = new GUIStyle(GUI.skin.box);
            m_menuStyle.fontStyle = FontStyle.Bold;
            m_menuStyle.fontSize = 20;
            m_menuStyle.normal.textColor = Color.yellow;
            m_menuStyle.alignment = TextAnchor.UpperCenter;
        }

        public void AddCellNode(CellNode newNode)
        {
			// The child's Back button is added before this node is registered, so the child menu
			// must already have had Setup. It is appended after any nodes the child already holds.
			// Linking one child menu from two nodes gives it two Back buttons.
			if(newNode is CellNodeChildMenu menu)
			{

				menu.ChildMenu.AddCellNode(new CellNodeButton()
				{
					Name = "Back",
					Title = "Back",
					Description = "Go back to the previous page",
					OnButtonAction = () =>
					{						
						CellMenuViewer.SetIncomingMenuChange(this);						
					}
				});
			}

			RegisterNode(newNode);
        }

		/// <summary>
		/// Order matters: the ID is taken first, then the node is positioned, which moves the
		/// cursor and grows FullArea, and only then is it listed and indexed.
		/// </summary>
		private void RegisterNode(CellNode newNode)
		{
			newNode.AttachedToMenu = this;
			newNode.ID = ++m_lastNodeID;

			ConfigureNodePosition(newNode);

			Nodes.Add(newNode);
			
			// IDs come from an increasing counter, so Add never meets a duplicate key here.
			m_cellNodeByID.Add(m_lastNodeID, newNode);
			// A node without a name is found by its ID only; a repeated name keeps the first node.
			if (newNode.Name != null)
				m_cellNodeByName.TryAdd(newNode.Name, newNode);
		}

        public CellNode GetCellNode(uint id)
        {
            if (id == 0)
                return null;

            if(!m_cellNodeByID.TryGetValue(id,out var node))
            {
                return null;
            }

            return node;
        }

        public CellNode GetCellNode(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            if (!m_cellNodeByName.TryGetValue(name, out var node))
            {
                return null;
            }

            return node;
        }

		/// <summary>
		/// Width and height grow by however far the node's far edge plus one step passes the
		/// current content edge. For example, with the view origin at 0, a node at x 0 and width
		/// 200 with step 250 makes the width 450; a later node in the same column adds 0. The area
		/// never shrinks.
		/// </summary>
		private void FixSpacingForFullArea(CellNode newNode)
		{

			var horiSpacing = Mathf.Max(newNode.GetAtmostRight() + m_buildSettings.Node_Horizontal_Step -  GetRightX(CellAreaType.Full) , 0);
			var vertSpacing = Mathf.Max(newNode.GetAtmostBottom() + m_buildSettings.Node_Vertical_Step - GetBottomY(CellAreaType.Full), 0);

			FullArea = new Rect(FullArea.x, 
			 FullArea.y,
			 FullArea.width + horiSpacing,
			 FullArea.height + vertSpacing);
		}

        /// <summary>
        /// LastBuildPosition equals the node's Position at this point, because
        /// ConfigureDirectionToNode has just placed it there.
        /// </summary>
        private void DetermineCorners(CellNode newNode)
        {
            m_currentState.UpperLeftCorner = m_currentState.LastBuildPosition;
			m_currentState.UpperRightCorner = new Vector2(m_currentState.LastBuildPosition.x + newNode.Size.x, m_currentState.LastBuildPosition.y);
			m_currentState.BottomLeftCorner = new Vector2(m_currentState.LastBuildPosition.x, m_currentState.LastBuildPosition.y + newNode.Size.y);
            m_currentState.BottomRightCorner = new Vector2(m_currentState.LastBuildPosition.x + newNode.Size.x, m_currentState.LastBuildPosition.y + newNode.Size.y);

			m_currentState.Top = m_currentState.LastBuildPosition.y;
			m_currentState.Bottom =m_currentState.LastBuildPosition.y + newNode.Size.y;
			m_currentState.Left = m_currentState.LastBuildPosition.x;
			m_currentState.Right =m_currentState.LastBuildPosition.x + newNode.Size.x; 

		}

        /// <summary>
        /// Any area type other than Full or View yields 0.
        /// </summary>
        private float GetBottomY(CellAreaType type)
        {
            switch (type)
            {
                case CellAreaType.Full:
                    return FullArea.y + FullArea.height;
                case CellAreaType.View:
                    return ViewArea.y + ViewArea.height;
                default:
                    return 0;
            }
        }
        private float GetRightX(CellAreaType type)
        {
            switch (type)
            {
                case CellAreaType.Full:
                    return FullArea.x + FullArea.width;
                case CellAreaType.View:
                    return ViewArea.x + ViewArea.width;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The position comes from the cursor before Size is set. Corners and the content area are
        /// computed after, because both read the new Size.
        /// </summary>
        private void ConfigureNodePosition(CellNode newNode)
        {
            ConfigureDirectionToNode(newNode);
			newNode.Size = new Vector2(m_buildSettings.Node_Width, m_buildSettings.Node_Height);

			DetermineCorners(newNode);
			FixSpacingForFullArea(newNode);
        }

        /// <summary>
        /// Example going Down with step 100 from cursor (20,30): nodes land at (20,30), (20,130),
        /// (20,230). A direction other than Right or Down leaves x and y at 0.
        /// </summary>
        private void ConfigureDirectionToNode(CellNode cellNode)
        {
            float x = 0, y = 0;

            switch (m_buildDirection)
            {
                case CellNodeBuildDirection.Right:
					x = m_currentState.LastBuildPosition.x + m_buildSettings.Node_Horizontal_Step;
					y = m_currentState.LastBuildPosition.y;
                    break;

                case CellNodeBuildDirection.Down:
                    x = m_currentState.LastBuildPosition.x;
					y = m_currentState.LastBuildPosition.y + m_buildSettings.Node_Vertical_Step;
                    break;
            }

            if (m_firstBuild)
                m_firstBuild = false;
            else
            {
				m_currentState.LastBuildPosition = new Vector2(x, y);
            }
            cellNode.Position = m_currentState.LastBuildPosition;
        }

        /// <summary>
        /// The title is drawn 40 units above the view box. FullArea is the scroll content with an
        /// always-shown vertical bar. Nodes draw in the order they were added, in content
        /// coordinates.
        /// </summary>
        public void OnGUI()
        {
            InitStyles();
            GUI.Label(new Rect(ViewArea.x,ViewArea.y - 40f, ViewArea.width, 40f),m_menuName,m_menuStyle);
			GUI.Box(ViewArea,"",m_menuStyle);
            m_scrollPos = GUI.BeginScrollView(ViewArea, m_scrollPos, FullArea,false,true);

            for (int i = 0; i < Nodes.Count; i++)
            {
                Nodes[i].Display();
            }

            GUI.EndScrollView();
        }
    }

}
