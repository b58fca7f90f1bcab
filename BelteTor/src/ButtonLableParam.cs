/*
 * Holds the layout and look of a label drawn beside a button. ButtonLablePosition carries a
 * serializable layout: rectangle, text point, two ellipse positions and sizes, line points and a
 * width cap. ButtonLabelParam.SetButtonlParam copies that layout into bindable properties, and the
 * theme and gesture methods fill in colors and image paths. The available text width is the
 * layout's MaxLableWidth minus 20 for each of the unstorability and turbo icons that is shown,
 * recomputed whenever an icon's visibility or the layout changes. The static turbo icon path set
 * through SetTurboIcon is copied into each label only when it is constructed.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using BelteTor;
using ToolLibrary;
using UiLibrary;

namespace BelteTor
{
    /// <summary>
    /// Plain layout record with no change notification; ButtonLabelParam reads it only inside
    /// SetButtonlParam, so later edits to it reach a label only if that method is called again.
    /// </summary>
    [Serializable]
    public class ButtonLablePosition
    {
        /// <summary>
        /// Public fields rather than properties, so the constructor can assign Width and Height on
        /// them in place; a Size property would hand back a copy and that member assignment would
        /// not compile.
        /// </summary>
        public Size BigPointSize, SmallPointSize;

        /// <summary>
        /// Only the ids, alignment and width cap come from the arguments. LabelRect, TextPoint,
        /// BigPoint and SmallPoint start zeroed and LinePoints starts null, so they must be set
        /// before SetButtonlParam uses them.
        /// </summary>
        public ButtonLablePosition(int id, int buttonId, int maxLableWidth = 100, HorizontalAlignment textAlign = HorizontalAlignment.Left)
        {
            ID = id;
            ButtonId = buttonId;
            TextAlign = textAlign;
            MaxLableWidth = maxLableWidth;

            // Default dot sizes are 10 by 10 for the big dot and 6 by 6 for the small one, in the
            // same units as the other coordinates.
            BigPointSize.Width = 10;
            BigPointSize.Height = 10;
            SmallPointSize.Width = 6;
            SmallPointSize.Height = 6;
        }

        private int _id;
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        private int _buttonId;
        public int ButtonId
        {
            get { return _buttonId; }
            set { _buttonId = value; }
        }

        private HorizontalAlignment _textAlign;
        public HorizontalAlignment TextAlign
        {
            get { return _textAlign; }
            set { _textAlign = value; }
        }

        private Rect _labelRect;
        public Rect LabelRect
        {
            get { return _labelRect; }
            set { _labelRect = value; }
        }

        private Point _textPoint;
        public Point TextPoint
        {
            get { return _textPoint; }
            set { _textPoint = value; }
        }

        private Point _bigPoint;
        public Point BigPoint
        {
            get { return _bigPoint; }
            set { _bigPoint = value; }
        }

        private Point _smallPoint;
        public Point SmallPoint
        {
            get { return _smallPoint; }
            set { _smallPoint = value; }
        }

        /// <summary>
        /// SetButtonlParam uses only arrays of two or three points; any other length, or null,
        /// leaves the label's line coordinates unchanged.
        /// </summary>
        private Point[] _linePoints;
        public Point[] LinePoints
        {
            get { return _linePoints; }
            set { _linePoints = value; }
        }

        /// <summary>
        /// Text width before icon space is taken off; ButtonLabelParam subtracts 20 for each
        /// visible icon, so the default 100 leaves 60 when both icons are shown.
        /// </summary>
        private int _maxLableWidth;
        public int MaxLableWidth
        {
            get { return _maxLableWidth; }
            set { _maxLableWidth = value; }
        }
    }

    /// <summary>
    /// Filled from a ButtonLablePosition by SetButtonlParam and from the theme and gesture methods;
    /// TextMaxWidth and the border ellipse values are computed inside setters rather than supplied
    /// by callers.
    /// </summary>
    public class ButtonLabelParam : LabelParamBase
    {
        /// <summary>
        /// Shared by all instances but read only in the constructor, so changing it later does not
        /// update labels that already exist.
        /// </summary>
        private static string s_turboIcon;

        /// <summary>
        /// ShowUnstorability is set to Hidden here, which passes 0 to the ImgWidth setter.
        /// ShowTurbo is not assigned, so ImgWidthTurbo stays 0 even though _showTurbo's default
        /// value is Visibility.Visible.
        /// </summary>
        public ButtonLabelParam()
        {
            FontColor = "#FFFFFF";
            LineColor = "#848484";
            PointColor = "#FFFFFF";
            Width = 200;
            Height = 100;
            ShowUnstorability = Visibility.Hidden;
            // Passes s_turboIcon, which is null if SetTurboIcon was never called, to the setter in
            // place of the path given in the field initializer.
            ImgTurbo = s_turboIcon;
        }

        /// <summary>
        /// Call this before constructing labels; existing instances keep the path they copied.
        /// </summary>
        public static void SetTurboIcon(string turboIcon)
        {
            s_turboIcon = turboIcon;
        }

        private string _imgNormal;
        public string ImgNormal
        {
            get { return _imgNormal;}
            set { SetValue(ref _imgNormal, value); }
          }

        private string _imgHover;
        public string ImgHover
        {
            get { return _imgHover; }
            set { SetValue(ref _imgHover, value); }
        }

        private string _imgSelected;
        public string ImgSelected
        {
            get { return _imgSelected; }
            set { SetValue(ref _imgSelected, value); }
          }

        private string _imgUnstorability = "/Images/Unstorability_Normal.png";
        public string ImgUnstorability
        {
            get { return _imgUnstorability; }
            set { SetValue(ref _imgUnstorability, value); }
          }     

        private int _imgWidth;
        public int ImgWidth
        {
            get { return _imgWidth; }
            set 
            {
                // Only a real change recomputes the text width and raises the notification.
                if (value != _imgWidth)
                {
                    // Uses the incoming width rather than _imgWidth, because the field is updated
                    // only on the next line. With cap 100, turbo width 20 and a new value of 20,
                    // the result is 60. Before SetButtonlParam stores the cap, _textMaxValue is 0
                    // and the result is negative, for example -20.
                    TextMaxWidth = _textMaxValue - value - ImgWidthTurbo;
                    _imgWidth = value;
                    NotifyPropertyChanged("ImgWidth");
                }  
            }
        }

        private int _imgWidthTurbo;
        public int ImgWidthTurbo
        {
            get { return _imgWidthTurbo; }
            set
            {
                if (value != _imgWidthTurbo)
                {
                    // Mirrors the ImgWidth setter: the new turbo width plus the current
                    // unstorability width are taken off the cap.
                    TextMaxWidth = _textMaxValue - value - ImgWidth;
                    _imgWidthTurbo = value;
                    NotifyPropertyChanged("ImgWidthTurbo");
                }
            }
        }

        private string _imgTurbo = "/Images/TurboIcon_Yellow.png";
        public string ImgTurbo
        {
            get { return _imgTurbo; }
            set { SetValue(ref _imgTurbo, value); }
        }

        private Visibility _showUnstorability;
        public Visibility ShowUnstorability
        {
            get { return _showUnstorability; }
            set
            {
                // Runs before the change check, so assigning the same visibility again still
                // reapplies the width of 20 or 0. Collapsed counts like Hidden and frees the
                // space.
                ImgWidth = value == Visibility.Visible ? 20 : 0;
                if (value != _showUnstorability)
                {
                    _showUnstorability = value;
                    NotifyPropertyChanged("ShowUnstorability");
                }
            }
        }

        private Visibility _showTurbo;
        public Visibility ShowTurbo
        {
            get { return _showTurbo; }
            set
            {
                // Same width rule as ShowUnstorability: only Visible reserves 20 for the turbo
                // icon.
                ImgWidthTurbo = value == Visibility.Visible ? 20 : 0;
                if (value != _showTurbo)
                {
                    _showTurbo = value;
                    NotifyPropertyChanged("ShowTurbo");
                }
            }
        }

        private String _fontColor;
        public String FontColor
        {
            get { return _fontColor; }
            set { SetValue(ref _fontColor, value); }
        }

        private String _lineColor;
        public String LineColor
        {
            get { return _lineColor; }
            set { SetValue(ref _lineColor, value); }
        }

        private String _pointColor;
        public String PointColor
        {
            get { return _pointColor; }
            set { SetValue(ref _pointColor, value); }
        }

        private string _toolTipForground;
        public string ToolTipForground
        {
            get { return _toolTipForground; }
            set { SetValue(ref _toolTipForground, value); }
        }
        private string _toolTipBackground;
        public string ToolTipBackground
        {
            get { return _toolTipBackground; }
            set { SetValue(ref _toolTipBackground, value); }
        }

        /// <summary>
        /// White selects white text, a grey line and a dark tooltip background, the same text, line
        /// and point colors as the constructor. Every other theme value gets black text on a
        /// lighter grey tooltip. Tooltip colors are set only here, so they have no value until
        /// SetTheme runs.
        /// </summary>
        public void SetTheme(ThemeColorIndex theme)
        {
            if (theme == ThemeColorIndex.White)
            {
                FontColor = "#FFFFFF";
                LineColor = "#848484";
                PointColor = "#FFFFFF";
                ToolTipForground = "#FFFFFF";
                ToolTipBackground = "#2B2B2B";
            }
            else
            {
                FontColor = "#000000";
                LineColor = "#808080";
                PointColor = "#C0C0C0";
                ToolTipForground = "#000000";
                ToolTipBackground = "#A0A0A0";
            }
        }

        /// <summary>
        /// Only the four cursor directions set images; any other ButtonIndex leaves the three paths
        /// as they were. The theme changes only the normal image, white or gray, while the hover
        /// and selected paths are the same in both themes.
        /// </summary>
        public void SetGestureImage(ButtonIndex id, ThemeColorIndex theme)
        {
            switch (id)
            {
                case ButtonIndex.CursorLeft:
                    if (theme == ThemeColorIndex.White)
                    {
                        ImgNormal = "/Images/Gesture/left_white.png";
                        ImgHover = "/Images/Gesture/left_purple.png";
                        ImgSelected = "/Images/Gesture/left_yellow.png";
                    }
                    else
                    {
                        ImgNormal = "/Images/Gesture/left_gray.png";
                        ImgHover = "/Images/Gesture/left_purple.png";
                        ImgSelected = "/Images/Gesture/left_yellow.png";
                    }
                    break;
                case ButtonIndex.CursorRight:
                    if (theme == ThemeColorIndex.White)
                    {
                        ImgNormal = "/Images/Gesture/right_white.png";
                        ImgHover = "/Images/Gesture/right_purple.png";
                        ImgSelected = "/Images/Gesture/right_yellow.png";
                    }
                    else
                    {
                        ImgNormal = "/Images/Gesture/right_gray.png";
                        ImgHover = "/Images/Gesture/right_purple.png";
                        ImgSelected = "/Images/Gesture/right_yellow.png";
                    }
                    break;
                case ButtonIndex.CursorUp:
                    if (theme == ThemeColorIndex.White)
                    {
                        ImgNormal = "/Images/Gesture/up_white.png";
                        ImgHover = "/Images/Gesture/up_purple.png";
                        ImgSelected = "/Images/Gesture/up_yellow.png";
                    }
                    else
                    {
                        ImgNormal = "/Images/Gesture/up_gray.png";
                        ImgHover = "/Images/Gesture/up_purple.png";
                        ImgSelected = "/Images/Gesture/up_yellow.png";
                    }
                    break;
                case ButtonIndex.CursorDown:
                    if (theme == ThemeColorIndex.White)
                    {
                        ImgNormal = "/Images/Gesture/down_white.png";
                        ImgHover = "/Images/Gesture/down_Purple.png";
                        ImgSelected = "/Images/Gesture/down_yellow.png";
                    }
                    else
                    {
                        ImgNormal = "/Images/Gesture/down_gray.png";
                        ImgHover = "/Images/Gesture/down_Purple.png";
                        ImgSelected = "/Images/Gesture/down_yellow.png";
                    }
                    break;
            }
        }

        /// <summary>
        /// Overload for callers that supply all three paths themselves, for example for buttons the
        /// switch above does not cover.
        /// </summary>
        public void SetGestureImage(string imgNormal, string imgHover, string imgSelected)
        {
            ImgNormal = imgNormal;
            ImgHover = imgHover;
            ImgSelected = imgSelected;
        }

        /// <summary>
        /// Declared here rather than in LabelParamBase; SetButtonlParam fills it from
        /// ButtonLablePosition.TextAlign.
        /// </summary>
        private HorizontalAlignment _textAlign;
        public HorizontalAlignment TextAlign
        {
            get { return _textAlign; }
            set { SetValue(ref _textAlign, value); }
        }

        private Double _textLeft;
        public Double TextLeft
        {
            get { return _textLeft; }
            set { SetValue(ref _textLeft, value); }
        }

        /// <summary>
        /// Derived value: the cap minus both icon widths, written by the ImgWidth and ImgWidthTurbo
        /// setters and by SetButtonlParam. A direct assignment is overwritten at the next icon or
        /// layout change.
        /// </summary>
        private Double _textMaxWidth;
        public Double TextMaxWidth
        {
            get { return _textMaxWidth; }
            set { SetValue(ref _textMaxWidth, value); }
        }

        private Double _textTop;
        public Double TextTop
        {
            get { return _textTop; }
            set { SetValue(ref _textTop, value); }
        }

        private Double _textRight;
        public Double TextRight
        {
            get { return _textRight; }
            set { SetValue(ref _textRight, value); }
        }

        private Double _textBottom;
        public Double TextBottom
        {
            get { return _textBottom; }
            set { SetValue(ref _textBottom, value); }
        }

        /// <summary>
        /// Start, middle and end describe a line with up to two segments; when the middle equals
        /// the start, the first segment has zero length.
        /// </summary>
        private Double _lineStartX;
        public Double LineStartX
        {
            get { return _lineStartX; }
            set { SetValue(ref _lineStartX, value); }
        }

        private Double _lineStartY;
        public Double LineStartY
        {
            get { return _lineStartY; }
            set { SetValue(ref _lineStartY, value); }
        }

        private Double _lineMiddleX;
        public Double LineMiddleX
        {
            get { return _lineMiddleX; }
            set { SetValue(ref _lineMiddleX, value); }
        }

        private Double _lineMiddleY;
        public Double LineMiddleY
        {
            get { return _lineMiddleY; }
            set { SetValue(ref _lineMiddleY, value); }
        }

        private Double _lineEndX;
        public Double LineEndX
        {
            get { return _lineEndX; }
            set { SetValue(ref _lineEndX, value); }
        }

        private Double _lineEndY;
        public Double LineEndY
        {
            get { return _lineEndY; }
            set { SetValue(ref _lineEndY, value); }
        }

        private Double _ellipseBigX;
        public Double EllipseBigX
        {
            get { return _ellipseBigX; }
            set
            {
                _ellipseBigX = value;
                // The border sits one unit left of and above the big dot and, through the size
                // setters, is two units larger, so it surrounds the dot by one unit on every side.
                // A 10 by 10 dot at (50, 30) gets a 12 by 12 border at (49, 29).
                EllipseBorderX = value - 1;
                // Notifies on every assignment, whether or not the value changed.
                NotifyPropertyChanged("EllipseBigX");
            }
        }

        private Double _ellipseBigY;
        public Double EllipseBigY
        {
            get { return _ellipseBigY; }
            set
            {
                _ellipseBigY = value;
                EllipseBorderY = value - 1;
                NotifyPropertyChanged("EllipseBigY");
            }
        }

        private Double _ellipseBigWidth;
        public Double EllipseBigWidth
        {
            get { return _ellipseBigWidth; }
            set
            {
                _ellipseBigWidth = value;
                // Adding 2 keeps the border one unit wider on each side, matching the minus 1
                // offset applied to EllipseBorderX.
                EllipseBorderWidth = value + 2;
                NotifyPropertyChanged("EllipseBigWidth");
            }
        }

        private Double _ellipseBigHeight;
        public Double EllipseBigHeight
        {
            get { return _ellipseBigHeight; }
            set
            {
                _ellipseBigHeight = value;
                EllipseBorderHeight = value + 2;
                NotifyPropertyChanged("EllipseBigHeight");
            }
        }

        private Double _ellipseSmallX;
        public Double EllipseSmallX
        {
            get { return _ellipseSmallX; }
            set { SetValue(ref _ellipseSmallX, value); }
        }

        private Double _ellipseSmallY;
        public Double EllipseSmallY
        {
            get { return _ellipseSmallY; }
            set { SetValue(ref _ellipseSmallY, value); }
        }

        private Double _ellipseSmallWidth;
        public Double EllipseSmallWidth
        {
            get { return _ellipseSmallWidth; }
            set { SetValue(ref _ellipseSmallWidth, value); }
        }

        private Double _ellipseSmallHeight;
        public Double EllipseSmallHeight
        {
            get { return _ellipseSmallHeight; }
            set { SetValue(ref _ellipseSmallHeight, value); }
        }

        public Visibility _ellipseBorder;
        public Visibility ellipseBorder
        {
            get { return _ellipseBorder; }
            set { SetValue(ref _ellipseBorder, value); }
        }

        /// <summary>
        /// Border values are normally derived by the big ellipse setters; a direct assignment is
        /// overwritten when the big ellipse moves or is resized.
        /// </summary>
        private Double _ellipseBorderX;
        public Double EllipseBorderX
        {
            get { return _ellipseBorderX; }
            set { SetValue(ref _ellipseBorderX, value); }
        }

        private Double _ellipseBorderY;
        public Double EllipseBorderY
        {
            get { return _ellipseBorderY; }
            set { SetValue(ref _ellipseBorderY, value); }
        }

        private Double _ellipseBorderWidth;
        public Double EllipseBorderWidth
        {
            get { return _ellipseBorderWidth; }
            set { SetValue(ref _ellipseBorderWidth, value); }
        }

        private Double _ellipseBorderHeight;
        public Double EllipseBorderHeight
        {
            get { return _ellipseBorderHeight; }
            set { SetValue(ref _ellipseBorderHeight, value); }
        }

        /// <summary>
        /// Copies a layout into the bindable properties and is virtual so derived labels can extend
        /// the copy. At the end the width cap is stored first, and TextMaxWidth is then recomputed
        /// from it and the current icon widths.
        /// </summary>
        public virtual void SetButtonlParam(ButtonLablePosition posParam)
        {
            ID = posParam.ID;
            Left = posParam.LabelRect.Left;
            Top = posParam.LabelRect.Top;
            // Width and Height are ints, so the rectangle's size is truncated: 120.7 becomes 120.
            Width = (int)posParam.LabelRect.Width;
            Height = (int)posParam.LabelRect.Height;
            TextAlign = posParam.TextAlign;
            TextLeft = posParam.TextPoint.X;
            TextTop = posParam.TextPoint.Y;

            // Going through the big ellipse setters also places the border ellipse, so no separate
            // border step is needed.
            EllipseBigX = posParam.BigPoint.X;
            EllipseBigY = posParam.BigPoint.Y;
            EllipseSmallX = posParam.SmallPoint.X;
            EllipseSmallY = posParam.SmallPoint.Y;

            EllipseBigWidth = posParam.BigPointSize.Width;
            EllipseBigHeight = posParam.BigPointSize.Height;
            EllipseSmallWidth = posParam.SmallPointSize.Width;
            EllipseSmallHeight = posParam.SmallPointSize.Height;
            // A null array, or one whose length is not 2 or 3, skips this block and keeps the
            // previous line coordinates.
            if (posParam.LinePoints != null)
            {
                int count = posParam.LinePoints.Length;
                if (count == 2)
                {
                    // Two points: the middle is pinned to the start, so the drawn path is a single
                    // segment from point 0 to point 1.
                    LineStartX = LineMiddleX = posParam.LinePoints[0].X;
                    LineStartY = LineMiddleY = posParam.LinePoints[0].Y;
                    LineEndX = posParam.LinePoints[1].X;
                    LineEndY = posParam.LinePoints[1].Y;
                }
                else if (count == 3)
                {
                    // Three points: the middle is first set to the start and then overwritten with
                    // point 1, giving a bend at point 1.
                    LineStartX = LineMiddleX = posParam.LinePoints[0].X;
                    LineStartY = LineMiddleY = posParam.LinePoints[0].Y;
                    LineMiddleX = posParam.LinePoints[1].X;
                    LineMiddleY = posParam.LinePoints[1].Y;
                    LineEndX = posParam.LinePoints[2].X;
                    LineEndY = posParam.LinePoints[2].Y;
                }
            }
            // Stored before the recompute on the next line so that later ImgWidth and
            // ImgWidthTurbo changes also subtract from this cap. A cap of 150 with only the turbo
            // icon visible leaves 130.
            _textMaxValue = posParam.MaxLableWidth;
            TextMaxWidth = _textMaxValue - _imgWidth - ImgWidthTurbo;
        }

        /// <summary>
        /// Cap on text width before icon space is removed; it stays 0 until SetButtonlParam runs.
        /// </summary>
        private Double _textMaxValue;
    }
}
