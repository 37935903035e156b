/*
 * A menu entry control that switches between two looks when Selected is assigned. The setter
 * recolors the left line, the background and the title from brushes prepared at construction. It
 * also swaps the icon for an image file whose path is built from the control's Name.
 */
namespace lanrinia
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public partial class MenuItemControl : UserControl
    {
        private Brush defaultColor = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#232428"));
        /// <summary>
        /// Looked up in the application resources when the control is created; a missing key or a
        /// non-brush value yields null.
        /// </summary>
        private Brush iconColor = Application.Current.Resources["DefaultGreen"] as Brush;
        private bool isSelected = false;
        private Brush selectedColor = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#1F4A50"));
        private Brush whiteColor = Application.Current.Resources["DefaultWhite"] as Brush;

        public MenuItemControl()
        {
            this.InitializeComponent();
        }

        public bool Selected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // Every assignment reapplies the styling and reloads the icon, even when the value
                // is unchanged. Example: a control named home gets /Resources/Menu/home_1.png when
                // selected and /Resources/Menu/home.png otherwise.
                this.isSelected = value;
                if (value)
                {
                    this.lineLeft.Stroke = this.iconColor;
                    this.Background = this.selectedColor;
                    this.txtTitle.Foreground = this.iconColor;
                    this.imgIcon.Source = new BitmapImage(new Uri("/Resources/Menu/" + this.Name + "_1.png", UriKind.Relative));
                }
                else
                {
                    this.lineLeft.Stroke = this.defaultColor;
                    this.Background = this.defaultColor;
                    this.txtTitle.Foreground = this.whiteColor;
                    this.imgIcon.Source = new BitmapImage(new Uri("/Resources/Menu/" + this.Name + ".png", UriKind.Relative));
                }
            }
        }
    }
}
