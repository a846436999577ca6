// Stand-in for the commercial Telerik WinForms docking library, written from this project's
// callers. Document windows are tabs of the main document container, tool windows tabs of a
// strip along the bottom; a hidden window keeps its place in DockWindows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Telerik.WinControls.UI.Docking
{
    /// <summary>
    /// Windows registered with a RadDock are kept in one list, and a window counts as shown only
    /// while Place has wrapped it in a TabPage of the main document container or of the bottom tool
    /// strip. Unplace removes that page, and Tidy hides the tool strip and its splitter whenever
    /// that strip has no tabs. EnsureAreas builds both areas once, on first use, and takes over any
    /// windows the designer left inside strips; that is why EndInit, Place and LoadFromXml call it
    /// before touching the tabs. Tab selection and tab entry drive ActiveWindow, and closing runs
    /// through a cancellable DockWindowClosing event. The saved XML layout records only each
    /// window's area, visibility and selection, and this stub never produces floating, auto-hide or
    /// side-docked windows as the Telerik library can.
    /// </summary>
    public enum DockPosition { Left, Top, Right, Bottom, Fill }
    public enum DockState { Docked, TabbedDocument, Floating, AutoHide, Hidden }
    public enum DockWindowCloseAction { Close, CloseAndDispose, Hide }
    public enum SplitPanelSizeMode { Auto, Absolute, Relative, Fill }

    public class DockWindowEventArgs : EventArgs { public DockWindowEventArgs(DockWindow window) { DockWindow = window; } public DockWindow DockWindow { get; } }
    public delegate void DockWindowEventHandler(object sender, DockWindowEventArgs e);
    public class DockWindowCancelEventArgs : CancelEventArgs { public DockWindowCancelEventArgs(DockWindow window) { NewWindow = window; } public DockWindow NewWindow { get; } }
    public delegate void DockWindowCancelEventHandler(object sender, DockWindowCancelEventArgs e);

    /// <summary>Show, Hide and Visible go through the dock: shown means it has a tab.</summary>
    public class DockWindow : Panel
    {
        internal RadDock m_dock;
        internal bool m_tool;
        public DockWindow() { SetStyle(ControlStyles.Selectable, true); }
        public DockWindowCloseAction CloseAction { get; set; } = DockWindowCloseAction.CloseAndDispose;
        public DockState PreviousDockState { get; set; }
        public string Caption { get; set; }
        public new bool Visible { get { return m_dock != null ? Parent is TabPage : base.Visible; } set { if (value) Show(); else Hide(); } }
        public new void Show() { if (m_dock != null) m_dock.Place(this, false); else base.Show(); }
        public new void Hide() { if (m_dock != null) m_dock.Unplace(this); else base.Hide(); }
        public void EnsureVisible() { m_dock?.Place(this, true); }
        public void Close() { if (m_dock != null) m_dock.CloseWindow(this); else if (CloseAction == DockWindowCloseAction.CloseAndDispose) Dispose(); }
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); if (Parent is TabPage) Parent.Text = Text; }
        protected override void Dispose(bool disposing) { if (disposing) m_dock?.Forget(this); base.Dispose(disposing); }
    }

    public class ToolWindow : DockWindow
    {
        public ToolWindow() { CloseAction = DockWindowCloseAction.Hide; }
        public ToolWindow(string text) : this() { Text = text; }
    }

    public class DocumentWindow : DockWindow { }

    /// <summary>Hosts a control, usually a form, filling the window.</summary>
    public class HostWindow : DockWindow
    {
        public HostWindow() { }
        public HostWindow(Control content) { LoadContent(content); }
        public Control Content { get; private set; }

        public void LoadContent(Control content)
        {
            if (Content != null) Controls.Remove(Content);
            var form = content as Form;
            if (form != null) { form.TopLevel = false; form.FormBorderStyle = FormBorderStyle.None; }
            content.Dock = DockStyle.Fill;
            Controls.Add(content);
            Content = content;
            Text = content.Text;
            content.Show();
        }
    }

    /// <summary>A panel holding its windows as the tabs of one TabControl.</summary>
    public class DockTabStrip : Panel, ISupportInitialize
    {
        internal readonly TabControl m_tabs = new TabControl { Dock = DockStyle.Fill };
        public DockTabStrip() { Controls.Add(m_tabs); }
        public RootRadElement RootElement { get; } = new RootRadElement();
        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    public class DocumentTabStrip : DockTabStrip { }
    public class ToolTabStrip : DockTabStrip { public bool CanUpdateChildIndex { get; set; } public int SelectedIndex { get; set; } }

    public class DocumentContainer : DockTabStrip
    {
        public Orientation Orientation { get; set; }
        public SplitPanelSizeInfo SizeInfo { get; } = new SplitPanelSizeInfo();
    }

    /// <summary>Windows the designer put into a strip are taken over in EndInit. A middle click on a tab closes its window.</summary>
    public class RadDock : RadControl
    {
        readonly List<DockWindow> m_windows = new List<DockWindow>();
        ToolTabStrip m_tools;
        Splitter m_splitter;
        DockWindow m_active;
        public event DockWindowEventHandler ActiveWindowChanged;
        public event DockWindowEventHandler DockWindowAdded;
        public event DockWindowCancelEventHandler DockWindowClosing;
        public event DockWindowEventHandler DockWindowClosed;
        public event DockWindowEventHandler DockWindowRemoved;

        /// <summary>Every window of the dock, hidden ones included.</summary>
        public IEnumerable<DockWindow> DockWindows { get { return m_windows.ToArray(); } }
        public DocumentContainer MainDocumentContainer { get; set; }
        public bool IsCleanUpTarget { get; set; }
        public Orientation Orientation { get; set; }

        public DockWindow ActiveWindow
        {
            get { return m_active; }
            set { if (value?.m_dock == this) Place(value, true); Activate(value); }
        }

        public override void EndInit() { EnsureAreas(); }
        public void AddDocument(DockWindow window) { AddDocument(window, DockPosition.Fill); }

        /// <summary>Fill puts the window among the documents, any other position among the tool windows.</summary>
        public void AddDocument(DockWindow window, DockPosition position)
        {
            Register(window, position != DockPosition.Fill);
            Place(window, true);
            DockWindowAdded?.Invoke(this, new DockWindowEventArgs(window));
        }

        public DockWindow GetWindow(string name) { return GetWindow<DockWindow>(name); }
        public T GetWindow<T>(string name) where T : DockWindow { return m_windows.OfType<T>().FirstOrDefault(x => x.Name == name); }
        public void CloseWindows(IEnumerable<DockWindow> windows) { foreach (var window in windows.ToArray()) CloseWindow(window); }
        public void RemoveAllDocumentWindows() { foreach (var window in m_windows.Where(x => !x.m_tool).ToArray()) RemoveWindow(window); }

        /// <summary>Takes the window out of the dock without disposing it.</summary>
        public void RemoveWindow(DockWindow window)
        {
            if (!m_windows.Contains(window)) return;
            Unplace(window);
            m_windows.Remove(window);
            window.m_dock = null;
            DockWindowClosed?.Invoke(this, new DockWindowEventArgs(window));
            DockWindowRemoved?.Invoke(this, new DockWindowEventArgs(window));
        }

        /// <summary>Closing (cancellable) first; then the window is hidden, or removed and per CloseAction disposed.</summary>
        internal void CloseWindow(DockWindow window)
        {
            var closing = new DockWindowCancelEventArgs(window);
            DockWindowClosing?.Invoke(this, closing);
            if (closing.Cancel) return;
            Unplace(window);
            if (window.CloseAction == DockWindowCloseAction.Hide) { DockWindowClosed?.Invoke(this, new DockWindowEventArgs(window)); return; }
            RemoveWindow(window);
            if (window.CloseAction == DockWindowCloseAction.CloseAndDispose) window.Dispose();
        }

        internal void Forget(DockWindow window)
        {
            if (!m_windows.Contains(window)) return;
            Unplace(window);
            m_windows.Remove(window);
            window.m_dock = null;
            DockWindowRemoved?.Invoke(this, new DockWindowEventArgs(window));
        }

        void Register(DockWindow window, bool tool)
        {
            if (window.m_dock != this) window.m_dock?.RemoveWindow(window);
            if (!m_windows.Contains(window)) m_windows.Add(window);
            if (window.m_tool != tool) Unplace(window);
            window.m_dock = this;
            window.m_tool = tool;
        }

        internal void Place(DockWindow window, bool select)
        {
            EnsureAreas();
            var page = window.Parent as TabPage;
            if (page == null)
            {
                page = new TabPage(window.Text) { Tag = window };
                ((Control)window).Visible = true;
                window.Dock = DockStyle.Fill;
                page.Controls.Add(window);
                (window.m_tool ? m_tools.m_tabs : MainDocumentContainer.m_tabs).TabPages.Add(page);
                Tidy();
            }
            if (select) ((TabControl)page.Parent).SelectedTab = page;
        }

        internal void Unplace(DockWindow window)
        {
            var page = window.Parent as TabPage;
            if (page == null) return;
            if (m_active == window) m_active = null;
            page.Controls.Remove(window);
            ((TabControl)page.Parent).TabPages.Remove(page);
            page.Dispose();
            Tidy();
        }

        void Tidy() { m_tools.Visible = m_splitter.Visible = m_tools.m_tabs.TabCount > 0; }

        void Activate(DockWindow window, bool focus = true)
        {
            window = window ?? MainDocumentContainer?.m_tabs.SelectedTab?.Tag as DockWindow;
            if (window == m_active || window == null) return;
            m_active = window;
            ActiveWindowChanged?.Invoke(this, new DockWindowEventArgs(window));
            // Focusing the window raises its GotFocus, which callers use to follow the active tab.
            if (focus && !window.ContainsFocus) window.Focus();
        }

        void EnsureAreas()
        {
            if (m_tools != null) return;
            var adopted = Controls.OfType<DockTabStrip>().SelectMany(s => s.Controls.OfType<DockWindow>().Select(w => new { Window = w, Tool = !(s is DocumentContainer) })).ToArray();
            MainDocumentContainer = MainDocumentContainer ?? new DocumentContainer();
            m_tools = Controls.OfType<ToolTabStrip>().FirstOrDefault() ?? new ToolTabStrip { Height = 200 };
            m_splitter = new Splitter { Dock = DockStyle.Bottom };
            MainDocumentContainer.Dock = DockStyle.Fill;
            m_tools.Dock = DockStyle.Bottom;
            Control[] order = { MainDocumentContainer, m_splitter, m_tools };
            for (int i = 0; i < order.Length; i++) { Controls.Add(order[i]); Controls.SetChildIndex(order[i], i); }
            foreach (var tabs in new[] { MainDocumentContainer.m_tabs, m_tools.m_tabs })
            {
                EventHandler activate = (sender, e) => Activate(((TabControl)sender).SelectedTab?.Tag as DockWindow);
                tabs.SelectedIndexChanged += activate;
                // A click into a window already has its focus target; taking the focus would swallow the click.
                tabs.Enter += (sender, e) => Activate(((TabControl)sender).SelectedTab?.Tag as DockWindow, false);
                tabs.MouseUp += OnTabsMouseUp;
            }
            foreach (var x in adopted) { x.Window.Parent.Controls.Remove(x.Window); Register(x.Window, x.Tool); Place(x.Window, x.Window == m_active); }
            Tidy();
        }

        void OnTabsMouseUp(object sender, MouseEventArgs e)
        {
            var tabs = (TabControl)sender;
            if (e.Button != MouseButtons.Middle) return;
            for (int i = 0; i < tabs.TabCount; i++)
            {
                if (tabs.GetTabRect(i).Contains(e.Location))
                {
                    CloseWindow((DockWindow)tabs.TabPages[i].Tag);
                    return;
                }
            }
        }

        /// <summary>Stores each named window's type, caption, area, and whether it is shown and selected.</summary>
        public void SaveToXml(string path)
        {
            var root = new XElement("RadDock", new XAttribute("Active", m_active?.Name ?? ""));
            foreach (var window in m_windows.Where(x => !string.IsNullOrEmpty(x.Name)))
            {
                var page = window.Parent as TabPage;
                root.Add(new XElement("Window",
                    new XAttribute("Name", window.Name), new XAttribute("Text", window.Text ?? ""), new XAttribute("Type", window.GetType().FullName),
                    new XAttribute("Tool", window.m_tool), new XAttribute("Shown", page != null),
                    new XAttribute("Selected", page != null && ((TabControl)page.Parent).SelectedTab == page)));
            }
            root.Save(path);
        }

        /// <summary>Restores the stored windows in order; one missing from the dock is made anew by name with its stored type.</summary>
        public void LoadFromXml(string path)
        {
            EnsureAreas();
            var root = XElement.Load(path);
            var selected = new List<DockWindow>();
            foreach (var x in root.Elements("Window"))
            {
                var name = (string)x.Attribute("Name");
                var window = GetWindow(name);
                if (window == null)
                {
                    var type = typeof(DockWindow).Assembly.GetType((string)x.Attribute("Type") ?? "") ?? typeof(HostWindow);
                    window = (DockWindow)Activator.CreateInstance(type);
                    window.Name = name;
                }
                Unplace(window);
                window.Text = (string)x.Attribute("Text");
                Register(window, (bool)x.Attribute("Tool"));
                if ((bool)x.Attribute("Shown")) Place(window, false);
                if ((bool)x.Attribute("Selected")) selected.Add(window);
            }
            selected.ForEach(x => Place(x, true));
            var active = GetWindow((string)root.Attribute("Active"));
            if (active != null) ActiveWindow = active;
        }
    }
}
