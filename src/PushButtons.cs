/*
 * Builds a row or column of toggle buttons in which at most one stays pressed. Each PushButton
 * flips its own Pressed state when tapped and then calls the CommandAction that PushButtons.Add
 * installs. That handler releases the other buttons, decides whether the tap may leave nothing
 * pressed, and reports the choice through SelectedAction. Pressed drives the button's colours, so
 * every state change repaints it.
 */
using Syncfusion.SfNumericUpDown.XForms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using WorkOrder = System.Collections.Generic.Dictionary<string, object>;
using Workstep = System.Collections.Generic.Dictionary<string, object>;
using Vehicle = System.Collections.Generic.Dictionary<string, object>;
using Service = System.Collections.Generic.Dictionary<string, object>;
using Address = System.Collections.Generic.Dictionary<string, object>;
using User = System.Collections.Generic.Dictionary<string, object>;
using Product = System.Collections.Generic.Dictionary<string, object>;
using Workflow = System.Collections.Generic.Dictionary<string, object>;
using RestSharp;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Printer = System.Collections.Generic.Dictionary<string,string>;
using Plugin.SimpleAudioPlayer;
using Syncfusion.XForms.PopupLayout;

namespace ShopManager
{
    public class PushButtons : StackLayout
    {
        List<PushButton> Buttons;

        public Action<Object> SelectedAction { get; set; }
        public PushButton Selected { get; private set; }
        public bool CanDeselectAll { get; set; }

        public PushButtons(StackOrientation orientation)
        {
            Buttons = new List<PushButton>();
            Selected = null;
            CanDeselectAll = false;

            Orientation = orientation;
            
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        public void Add(PushButton button)
        {
            // The tapped button has already toggled Pressed before this runs. Tapping the pressed
            // button again with CanDeselectAll false presses it again and skips SelectedAction.
            // With CanDeselectAll true, SelectedAction receives the now released button, and
            // Selected then becomes null.
            button.CommandAction = (Object obj) =>
            {
                Selected = (PushButton)obj;

                foreach (PushButton b in Buttons)
                {
                    if(b != Selected)
                    {
                        b.Pressed = false;
                    }
                }

                if(!Selected.Pressed && !CanDeselectAll)
                {
                    Selected.Pressed = true;
                }
                else
                {
                    SelectedAction?.Invoke(Selected);                    
                }

                if (!Selected.Pressed)
                {
                    Selected = null;
                }
            };

            // The button is tracked for mutual release and also added as a visible child, in the
            // order Add is called.
            Buttons.Add(button);
            Children.Add(button);
        }
    }

    public class PushButton : Button
    {
        private Color _SelectedColor = Color.Gray;
        public Color SelectedColor { get { return _SelectedColor; } set { _SelectedColor = value; } }

        private Color _DeselectedColor = Color.Gray;
        /// <summary>
        /// Setting this repaints the background at once, whatever the pressed state. The other
        /// colour setters only take effect at the next Pressed change.
        /// </summary>
        public Color DeselectedColor { get { return _DeselectedColor; } set { _DeselectedColor = value; BackgroundColor = _DeselectedColor; } }

        private Color _SelectedTextColor = Color.White;
        public Color SelectedTextColor { get { return _SelectedTextColor; } set { _SelectedTextColor = value; } }

        private Color _DeselectedTextColor = Color.Black;
        public Color DeselectedTextColor { get { return _DeselectedTextColor; } set { _DeselectedTextColor = value; TextColor = _DeselectedTextColor; } }

        public string Index { get; set; }
        /// <summary>
        /// Readable only inside the button. PushButtons.Add overwrites any earlier value, so a
        /// button reports to one handler.
        /// </summary>
        public Action<Object> CommandAction { private get; set; }

        private bool _pressed = false;
        public bool Pressed {
            get { return _pressed; }
            set { _pressed = value; Update(); }
        }

        public PushButton()
        {
            Index = "";

            HorizontalOptions = LayoutOptions.FillAndExpand;

            // Android gets tighter padding and a smaller minimum width, and keeps its text case as
            // written.
            if(Device.RuntimePlatform == Device.Android)
            {
                Padding = new Thickness(3, 3);
                MinimumWidthRequest = 40;
                TextTransform = TextTransform.None;
            }

            // Toggling before the callback lets the group handler see the new Pressed value.
            Command = new Command(() =>
            {
                Pressed = !Pressed;

                if (CommandAction != null)
                {
                    CommandAction.Invoke(this);
                }
            });
        }

        private void Update()
        {
            // This is also where the corners are squared, so a button keeps its default corners
            // until Pressed is first set.
            CornerRadius = 0;
            BackgroundColor = Pressed ? SelectedColor : DeselectedColor;
            TextColor = Pressed ? SelectedTextColor : DeselectedTextColor;
        }        

    }
}
