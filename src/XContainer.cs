/*
 * Paints a custom title bar across the top of a borderless host form and turns mouse input over it
 * into window dragging and button clicks. The constructor sets defaults and leaves the button
 * dictionary empty until CreateHandle strips the parent form's border and calls UpdateButtons.
 * Each Controlbox…Enabled setter rebuilds the dictionary the same way. OnPaint fills the
 * background, then draws the icon, the caption and the buttons, and while drawing the buttons it
 * stores each hit rectangle in that button's ButtonInfo. The mouse handlers hit-test against those
 * stored rectangles, set the hover and down flags that the next paint reads, move the parent while
 * a drag is active, and raise OnButtonClicked on release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// Fills its parent through Dock Fill and reserves the top TitleBarHeight pixels through
    /// Padding, so child controls docked inside sit below the bar.
    /// </summary>
    public class XContainer: ContainerControl
    {
        #region button Info
        /// <summary>
        /// Holds per-button state shared between painting and mouse handling: DrawControlbox writes
        /// Rect and reads the colours and flags, while the mouse handlers read Rect and write the
        /// flags.
        /// </summary>
        internal class ButtonInfo
        {
            /// <summary>
            /// Rect starts empty, so a button cannot be hit until it has been painted once.
            /// </summary>
            public ButtonInfo()
            {
                this.Rect = Rectangle.Empty;
                this.BackColorHover = Color.LightGray;
                this.BackColorDown = Color.Gray;
                this.IsHover = false;
                this.IsDown = false;
            }
            private Rectangle _Rect;
            public Rectangle Rect
            {
                get { return this._Rect; }
                set { this._Rect = value; }
            }
            private Color _BackColorHover;
            public Color BackColorHover
            {
                get { return this._BackColorHover; }
                set { this._BackColorHover = value; }
            }
            private Color _BackColorDown;
            public Color BackColorDown
            {
                get { return this._BackColorDown; }
                set { this._BackColorDown = value; }
            }
            private bool _IsHover;
            public bool IsHover
            {
                get { return this._IsHover; }
                set { this._IsHover = value; }
            }
            private bool _IsDown;
            public bool IsDown
            {
                get { return this._IsDown; }
                set { this._IsDown = value; }
            }
        }
        /// <summary>
        /// These values key the button dictionary and are passed to OnButtonClicked subscribers.
        /// </summary>
        public enum ButtonType
        {
            Close = 0,
            Maximum = 1,
            Minimum = 2,
            Goback = 3
        }
        #endregion
        #region events

        /*
         * All handlers that process OnButtonClicked events must have this delegate signature.
         */
        public delegate void OnButtonClickedEventHandler(ButtonType ButtonType, EventArgs e);
        /*
         * This is our event member variable. As you can see, it's of our
         * customized OnButtonClickedEventHandler type, which means it's basically
         * a reference to one or more methods that have the same signature as
         * declared in our handler type definition.
         */
        private OnButtonClickedEventHandler OnButtonClickedEvent;
        /*
         * This is the actual declaration of the OnButtonClicked event.
         * In a subscriber class, you'll use the OnButtonClicked event with
         * the += sign to subscribe to this event.
         */
        public event OnButtonClickedEventHandler OnButtonClicked
        {
            // If another thread replaces the field between the read and CompareExchange, the
            // exchange fails and returns the newer delegate, and the loop combines again against
            // that one.
            add
            {
                // Note that Combine() creates a new multicast delegate. Hence this will
                // be thread-safe since CompareExchange() is atomic.
                OnButtonClickedEventHandler handler2, handler = OnButtonClickedEvent;
                do
                {
                    handler2 = handler;
                    OnButtonClickedEventHandler combined = (OnButtonClickedEventHandler)Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref OnButtonClickedEvent, combined, handler2);
                } while (handler != handler2);
            }

            // Uses the same retry loop as add; removing a handler that was never subscribed leaves
            // the list unchanged.
            remove
            {
                // Note that Remove() creates a new multicast delegate. Hence this will
                // be thread-safe since CompareExchange() is atomic.
                OnButtonClickedEventHandler handler2, handler = OnButtonClickedEvent;
                do
                {
                    handler2 = handler;
                    OnButtonClickedEventHandler remaining = (OnButtonClickedEventHandler)Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref OnButtonClickedEvent, remaining, handler2);
                } while (handler != handler2);
            }
        }
        #endregion
        #region 标题区域

        /*控制器区域 按钮*/
        private bool m_hover_close;
        private bool m_down_close;
        private Image m_close_image_normal;
        private Image m_close_image_down;
        private Image m_close_image_hover;
        private Image m_current_image;
        /// <summary>
        /// Space around each button image, set in the constructor: scaled 10 on the left and right,
        /// 5 above and below.
        /// </summary>
        private Padding m_button_padding;


        /// <summary>
        /// Set by a left press in the title bar outside the buttons and cleared on release; while
        /// it is set, OnMouseMove moves the parent.
        /// </summary>
        private bool m_is_being_dragged;
        /// <summary>
        /// The client-area point where the drag started; OnMouseMove keeps this point under the
        /// cursor.
        /// </summary>
        private Point m_current_mouse_location;
        /// <summary>
        /// The drag zone spans the control's width and is TitleBarHeight tall; the TitleBarHeight
        /// setter, CreateHandle and every resize recompute it.
        /// </summary>
        private Rectangle m_title_bar_rect;
        private Size m_icon_size;

        /// <summary>
        /// Null until UpdateButtons first runs. It holds only the enabled buttons and is replaced
        /// rather than edited on every rebuild, which also clears all hover and down state.
        /// </summary>
        private Dictionary<ButtonType, ButtonInfo> m_buttons;

        /*标题高度*/
        private int m_titlebar_height;
        /*绘制标题图标*/
        private bool m_draw_icon;
        /*绘制标题颜色*/
        private Color m_text_color;
        private Color m_back_color;
        /*
         * 获取/设置标题栏高度
         */
        public int TitleBarHeight
        {
            get { return this.m_titlebar_height; }
            set
            {
                // Top padding keeps docked children out of the bar; the drag rectangle uses the
                // current Width.
                this.m_titlebar_height = value;
                this.Padding = new Padding(0, this.m_titlebar_height, 0, 0);
                this.m_title_bar_rect = new Rectangle(0, 0, this.Width, this.m_titlebar_height);
                this.Invalidate();
            }
        }
        public bool DrawIcon
        {
            get { return this.m_draw_icon; }
            set { this.m_draw_icon = value; this.Invalidate(); }
        }
        public Color TitleBarTextColor
        {
            get { return this.m_text_color; }
            set { this.m_text_color = value; this.Invalidate(); }
        }
        public Color TitleBarBackColor
        {
            get { return this.m_back_color; }
            set { this.m_back_color = value; this.Invalidate(); }
        }
        public Color TitleBarDisabledTextColor { get; set; }
        public Color TitleBarEnabledTextColor { get; set; }




        /*父窗体对象*/
        private Form _ContainerForm;
        /// <summary>
        /// The painting code reads this form's Icon, Font and WindowState, so it must be set before
        /// the control paints.
        /// </summary>
        public Form ContainerForm
        {
            get { return _ContainerForm; }
            set { _ContainerForm = value; }
        }

        #endregion
        #region 控制器区域

        private bool _ControlboxMinimumButtonEnabled;
        /// <summary>
        /// Each of the four enable setters rebuilds the button set at once, so toggling one redraws
        /// the bar with that button added or removed.
        /// </summary>
        public bool ControlboxCloseButtonEnabled
        {
            get
            {
                return this._ControlboxCloseButtonEnabled;
            }
            set
            {
                this._ControlboxCloseButtonEnabled = value;
                UpdateButtons();
            }
        }
        private bool _ControlboxMaximumButtonEnabled;
        public bool ControlboxMaximumButtonEnabled
        {
            get
            {
                return this._ControlboxMaximumButtonEnabled;
            }
            set
            {
                this._ControlboxMaximumButtonEnabled = value;
                UpdateButtons();
            }
        }
        public bool ControlboxMinimumButtonEnabled
        {
            get
            {
                return this._ControlboxMinimumButtonEnabled;
            }
            set
            {
                this._ControlboxMinimumButtonEnabled = value;
                UpdateButtons();
            }
        }
        private bool _ControlboxGobackButtonEnabled;
        public bool ControlboxGobackButtonEnabled
        {
            get
            {
                return this._ControlboxGobackButtonEnabled;
            }
            set
            {
                this._ControlboxGobackButtonEnabled = value;
                UpdateButtons();
            }
        }
        private bool _ControlboxCloseButtonEnabled;

        /*
         * 绘制按钮
         */
        private void UpdateButtons()
        {
            // Each call starts a fresh dictionary. Buttons are added in the order Close, Maximum,
            // Minimum, Goback, and DrawControlbox lays them out from the right edge in enumeration
            // order.
            m_buttons = new Dictionary<ButtonType, ButtonInfo>();
            if (this.ControlboxCloseButtonEnabled)
            {
                // Close gets its own hover and pressed colours; the other buttons use light grey
                // and grey.
                if (!m_buttons.ContainsKey(ButtonType.Close))
                    m_buttons.Add(ButtonType.Close, new ButtonInfo()
                    {
                        BackColorDown = Color.FromArgb(242, 112, 122),
                        BackColorHover = Color.FromArgb(231, 17, 35),
                    });
            }
            else
            {
                if (m_buttons.ContainsKey(ButtonType.Close))
                    m_buttons.Remove(ButtonType.Close);
            }

            if (this.ControlboxMaximumButtonEnabled)
            {
                if (!m_buttons.ContainsKey(ButtonType.Maximum))
                    m_buttons.Add(ButtonType.Maximum, new ButtonInfo()
                    {
                        BackColorDown = Color.Gray,
                        BackColorHover = Color.LightGray,
                    });
            }
            else
            {
                if (m_buttons.ContainsKey(ButtonType.Maximum))
                    m_buttons.Remove(ButtonType.Maximum);
            }
            if (this.ControlboxMinimumButtonEnabled)
            {
                if (!m_buttons.ContainsKey(ButtonType.Minimum))
                    m_buttons.Add(ButtonType.Minimum, new ButtonInfo()
                    {
                        BackColorDown = Color.Gray,
                        BackColorHover = Color.LightGray,
                    });
            }
            else
            {
                if (m_buttons.ContainsKey(ButtonType.Minimum))
                    m_buttons.Remove(ButtonType.Minimum);
            }
            if (this.ControlboxGobackButtonEnabled)
            {
                if (!m_buttons.ContainsKey(ButtonType.Goback))
                    m_buttons.Add(ButtonType.Goback, new ButtonInfo()
                   {
                       BackColorDown = Color.Gray,
                       BackColorHover = Color.LightGray,
                   });
            }
            else
            {
                if (m_buttons.ContainsKey(ButtonType.Goback))
                    m_buttons.Remove(ButtonType.Goback);
            }
            // The new ButtonInfo objects have empty Rects until this repaint assigns them.
            this.Invalidate();
        }
        #endregion
        #region 框架事件
        /// <summary>
        /// 窗体控制器
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            // Repaints so the button positions, which are measured from Width, follow the new
            // size.
            base.OnSizeChanged(e);
            this.m_title_bar_rect = new Rectangle(0, 0, this.Width, this.m_titlebar_height);
            this.Invalidate();
        }

        /// <summary>
        /// 标题
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            // DrawTitleBarText draws the caption from Text, so a change needs a repaint.
            base.OnTextChanged(e);
            this.Invalidate();
        }

        #endregion
        #region 鼠标事件

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button is handled; other buttons also skip the base call, so MouseDown
            // subscribers see left presses only.
            if ((e.Button == MouseButtons.Left))
            {
                bool buttonPressed = false;
                foreach (KeyValuePair<ButtonType, ButtonInfo> item in m_buttons)
                {
                    if (item.Value.Rect.Contains(e.Location))
                    {
                        // A pressed button shows its down colour because hover is cleared here and
                        // DrawControlbox tests hover first.
                        item.Value.IsHover = false;
                        item.Value.IsDown = true;
                        buttonPressed = true;
                    }
                    else
                    {
                        item.Value.IsHover = false;
                        item.Value.IsDown = false;
                    }
                }

                // Dragging starts only from the title bar and never from a press on a button.
                // Example: a press at (120, 20) under a 52-high bar starts a drag and records
                // (120, 20).
                if (!buttonPressed && this.m_title_bar_rect.Contains(e.Location))
                {
                    this.m_is_being_dragged = true;
                    this.m_current_mouse_location = e.Location;
                }

                this.Invalidate();
                base.OnMouseDown(e);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_is_being_dragged)
            {
                // MousePosition is in screen coordinates, so subtracting the grab offset keeps the
                // grabbed point under the cursor. Example: a grab at (120, 20) with the cursor at
                // screen (620, 320) puts the parent at (500, 300). This relies on the control
                // sitting at the parent's top-left with no parent border.
                this.Parent.Location = Point.Subtract(MousePosition, new Size(m_current_mouse_location));
            }
            foreach (KeyValuePair<ButtonType, ButtonInfo> item in m_buttons)
            {
                if (item.Value.Rect.Contains(e.Location))
                {
                    // A button already pressed keeps its down state while the cursor stays on it.
                    // Moving off clears both flags, so the pressed look does not return when the
                    // cursor comes back.
                    if (!item.Value.IsDown)
                    {
                        item.Value.IsHover = true;
                        item.Value.IsDown = false;
                    }
                }
                else
                {
                    item.Value.IsHover = false;
                    item.Value.IsDown = false;
                }
            }
            this.Invalidate();
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Leaving the control clears every button's highlight and pressed look.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            foreach (KeyValuePair<ButtonType, ButtonInfo> item in m_buttons)
            {
                item.Value.IsHover = false;
                item.Value.IsDown = false;
            }
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (m_is_being_dragged)
            {
                this.m_is_being_dragged = false;
            }
            foreach (KeyValuePair<ButtonType, ButtonInfo> item in m_buttons)
            {
                // The click is raised for every button whose rectangle contains the release point,
                // whether or not the press started there, and that button is left hovered.
                if (item.Value.Rect.Contains(e.Location))
                {
                    item.Value.IsHover = true;
                    item.Value.IsDown = false;

                    // The field is copied to a local so that a handler removed on another thread
                    // after the null check is still a valid delegate to call.
                    OnButtonClickedEventHandler handler = this.OnButtonClickedEvent;
                    if (handler != null)
                        handler(item.Key, EventArgs.Empty);
                }
                else
                {
                    item.Value.IsHover = false;
                    item.Value.IsDown = false;
                }
            }
            this.Invalidate();
            base.OnMouseUp(e);
        }
        #endregion



        /// <summary>
        /// All four buttons start disabled: three flags are cleared here, and the close flag keeps
        /// its default of false. The bar height of 52 is not DPI-scaled, whereas the padding and
        /// icon size are.
        /// </summary>
        public XContainer()
        {
            //控制器区域
            m_hover_close = false;
            m_down_close = false;
            this.m_close_image_normal = global::Zenvitor.CommUtilities.ResMgr.Table.BtnControlboxCloseNormal;
            this.m_close_image_down = global::Zenvitor.CommUtilities.ResMgr.Table.BtnControlboxCloseDown;
            this.m_close_image_hover = global::Zenvitor.CommUtilities.ResMgr.Table.BtnControlboxCloseHover;
            m_current_image = m_close_image_normal;
            m_button_padding = new Padding(DpiHelper.GetScaledValue(10, DpiHelper.ScaleXY.X), DpiHelper.GetScaledValue(5, DpiHelper.ScaleXY.X),
                                           DpiHelper.GetScaledValue(10, DpiHelper.ScaleXY.X), DpiHelper.GetScaledValue(5, DpiHelper.ScaleXY.X));
            m_is_being_dragged = false;
            m_current_mouse_location = Point.Empty;
            m_title_bar_rect = Rectangle.Empty;
            m_icon_size = DpiHelper.GetScaledSize(16, 16);
            m_buttons = null;

            this.TitleBarHeight = 52;
            this.m_draw_icon = false;
            this.m_text_color = Color.Gainsboro;
            this.TitleBarDisabledTextColor = this.m_text_color;
            this.TitleBarEnabledTextColor = Color.DarkGray;
            this.m_back_color = Color.Black;

            //父窗体
            this.ContainerForm = null;

            //窗体初始化 
            this._ControlboxMinimumButtonEnabled = false;
            this._ControlboxGobackButtonEnabled = false;
            this._ControlboxMaximumButtonEnabled = false;

            // User painting with double buffering and full repaint on resize avoids flicker, since
            // the buttons are redrawn on every mouse move.
            this.SetStyle(ControlStyles.UserPaint |
            ControlStyles.ResizeRedraw |
            ControlStyles.AllPaintingInWmPaint, true);
            this.DoubleBuffered = true;

            this.Dock = DockStyle.Fill;
            this.MinimumSize = new Size(100, 100);
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// ParentForm must be non-null here, so the control has to be on a form before its handle
        /// is created.
        /// </summary>
        protected override void CreateHandle()
        {
            base.CreateHandle();

            // Removing the border makes the form's client area start at its window origin, which
            // the drag arithmetic depends on.
            this.ParentForm.FormBorderStyle = FormBorderStyle.None;
            // Pixels painted exactly in Fuchsia show through the form.
            this.ParentForm.TransparencyKey = Color.Fuchsia;
            this.ParentForm.BackColor = SystemColors.ControlDarkDark;
            // Caps maximising at the working area of the screen that held the form at handle
            // creation.
            this.ParentForm.MaximumSize = Screen.FromRectangle(this.ParentForm.Bounds).WorkingArea.Size;

            // This is the first point where the drag rectangle and the button dictionary get
            // filled in; before it, m_buttons is null.
            this.m_title_bar_rect = new Rectangle(0, 0, this.Width, this.m_titlebar_height);
            UpdateButtons();
        }

        private void DrawTitleBar(Graphics g)
        {
            using (SolidBrush brush = new SolidBrush(this.m_back_color))
            {
                g.FillRectangle(brush, new Rectangle(0, 0, this.Width - 1, this.m_titlebar_height));
            }
        }
        /// <summary>
        /// Paints the whole control in the title bar colour, except the last column and row, so the
        /// area below the bar shares that colour.
        /// </summary>
        private void DrawWindowBorder(Graphics g)
        {
            using (SolidBrush brush = new SolidBrush(this.m_back_color))
            {
                g.FillRectangle(brush, new Rectangle(0, 0, this.Width - 1, this.Height - 1));
            }
        }
        private void DrawTitleBarIcon(Graphics g)
        {
            if (this.m_draw_icon)
            {
                // Example with a 16-pixel icon in a 52-high bar: y = (52 - 16) / 2 = 18, which
                // centres the icon vertically.
                Rectangle icon_rectangle = new Rectangle(new Point(DpiHelper.GetScaledValue(10, DpiHelper.ScaleXY.X),
                                                                  (int)Math.Round((m_titlebar_height - m_icon_size.Height) / 2.0)),
                                                         m_icon_size);
                g.DrawIcon(ContainerForm.Icon, icon_rectangle);
            }
        }
        private void DrawTitleBarText(Graphics g)
        {
            Font control_font = this.Font;
            //计算绘制坐标点
            SizeF font_size = g.MeasureString(this.Text, control_font);
            int start_x = DpiHelper.GetScaledValue(10, DpiHelper.ScaleXY.X);
            // With an icon, the caption starts after the icon width plus 15 scaled pixels instead
            // of 10.
            if (this.m_draw_icon)
            {
                start_x = m_icon_size.Width + DpiHelper.GetScaledValue(15, DpiHelper.ScaleXY.X);
            }
            // The vertical position centres the measured text height: a 17.5-high string in a
            // 52-high bar gives (52 - 17.5) / 2 = 17.25, rounded to 17.
            Point start_point = new Point(start_x, //图标宽+边距
                                          (int)Math.Round((m_titlebar_height - font_size.Height) / 2.0f));


            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            //画标题
            using (SolidBrush brush = new SolidBrush(this.m_text_color))
            {
                using (StringFormat sf = new StringFormat
                {
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Near,
                })
                {
                    g.DrawString(this.Text, this.Font, brush, start_point, sf);
                }
            }
        }

        private Rectangle GetControlboxRect()
        {
            Size button_size = new Size(m_current_image.Size.Width + m_button_padding.Left + m_button_padding.Right,
                                        m_current_image.Size.Height + m_button_padding.Top + m_button_padding.Bottom);
            Point control_point = new Point(this.Width - button_size.Width, 0);
            return new Rectangle(control_point, button_size);
        }

        /// <summary>
        /// Lays the buttons out right to left and records each hit rectangle while painting, so
        /// hit-testing always matches the last paint.
        /// </summary>
        private void DrawControlbox(Graphics g)
        {
            int total_width = 0;

            foreach (KeyValuePair<ButtonType, ButtonInfo> item in m_buttons)
            {
                Image img = null;
                switch (item.Key)
                {
                    case ButtonType.Close:
                        img = ResMgr.Table.BtnControlboxCloseNormal;
                        break;
                    // The maximise slot shows the restore image while the container form is
                    // maximised.
                    case ButtonType.Maximum:
                        if (this.ContainerForm.WindowState == FormWindowState.Maximized)
                            img = ResMgr.Table.BtnControlboxRestoreNormal;
                        else
                            img = ResMgr.Table.BtnControlboxMaxNormal;
                        break;
                    case ButtonType.Minimum:
                        img = ResMgr.Table.BtnControlboxMinNormal;
                        break;
                    case ButtonType.Goback:
                        img = ResMgr.Table.BtnControlboxBackNormal;
                        break;
                    default:
                        break;
                }
                if (img != null)
                {
                    // Example with padding 10 on each side, 30-wide images and a 400-wide control:
                    // the first button gets pic_x = 400 - 30 - 0 - 10 = 360 and a Rect starting at
                    // 350, 50 wide; the second gets pic_x = 400 - 30 - 50 - 10 = 310.
                    int pic_x = this.Width - img.Size.Width - total_width - this.m_button_padding.Right;
                    // This is the centring offset: a 20-high image in a 52-high bar gives (52 -
                    // 20) / 2 = 16.
                    double pic_y = (m_titlebar_height - img.Size.Height) / 2.0;
                    // The hit area spans the full bar height and is wider than the image by the
                    // left and right padding.
                    item.Value.Rect = new Rectangle(pic_x - this.m_button_padding.Left, 0,
                                                    img.Size.Width + this.m_button_padding.Left + this.m_button_padding.Right,
                                                    m_titlebar_height);
                    // The hover colour wins if both flags are set; a button in neither state gets
                    // no background.
                    if (item.Value.IsHover)
                    {
                        using (SolidBrush brush = new SolidBrush(item.Value.BackColorHover))
                        {
                            g.FillRectangle(brush, item.Value.Rect);
                        }
                    }
                    else
                    {
                        if (item.Value.IsDown)
                        {
                            using (SolidBrush brush = new SolidBrush(item.Value.BackColorDown))
                            {
                                g.FillRectangle(brush, item.Value.Rect);
                            }
                        }
                    }
                    g.DrawImage(img, new Point(pic_x, (int)Math.Round(pic_y)));
                    // Advances the offset from the right edge by one full button width.
                    total_width += img.Size.Width + this.m_button_padding.Left + this.m_button_padding.Right;
                }

            }

        }

        /// <summary>
        /// Draw order matters: the background fill comes first, and the icon, caption and buttons
        /// are painted over it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            //------------------------------- Init param ----------------------------------

            Graphics g = e.Graphics;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            g.Clear(BackColor);

            //------------------------------- Drawing starts ------------------------------

            //边框
            DrawWindowBorder(g);
            //标题栏图标
            DrawTitleBarIcon(g);
            //标题
            DrawTitleBarText(g);
            //控制按钮
            DrawControlbox(g);

            //------------------------------- Drawing ends --------------------------------

            base.OnPaint(e);
        }
    }
}
