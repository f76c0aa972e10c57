/*
 * Holds the data for one row of a list: its Type picks which layout MenuViewCell shows, Title,
 * Icon and Input fill that layout, and Command runs when the row's switch or edit button is used.
 * TargetType, Payload1 and Payload2 hold extra values for whoever reads them.
 */
using System;
using Xamarin.Forms;

namespace ShopManager
{
    public class Menu
    {
        public enum MenuType
        {
            Menu,
            Switch,
            Text
        }

        public MenuType Type { get; set; }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public string Icon { get; set; }

        public Type TargetType { get; set; }

        public string Payload1 { get; set; }
        public ShopConfig Payload2 { get; set; }

        public Command Command { get; set; }

        public bool IsToggled { get; set; }

        public string Input { get; set; }

        public Menu(MenuType type, string title, string icon = "", Command command = null) : this(type, title, icon, null, "", null, command, "") { }
        /// <summary>
        /// The string argument here becomes Input, the text a Text row shows under its title.
        /// </summary>
        public Menu(MenuType type, string title, string icon = "", string value = "", Command command = null) : this(type, title, icon, null, "", null, command, value) { }
        /// <summary>
        /// Both shorter overloads end here with no target type and no payloads; Subtitle always
        /// starts empty and IsToggled false.
        /// </summary>
        public Menu(MenuType type, string title, string icon = "", Type targetType = null, string payload1 = "", ShopConfig payload2 = null, Command command = null, string value = "")
        {
            Type = type;
            Title = title;
            Subtitle = "";
            Icon = icon;
            TargetType = targetType;
            Payload1 = payload1;
            Payload2 = payload2;
            Command = command;
            IsToggled = false;
            Input = value;
        }
    }
}
