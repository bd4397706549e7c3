/*
 * Turns an integer status into a background brush: green, red, flashing red, or gray for any other
 * value.
 */
namespace OSDiag
{
    using OSDiag.Classes;
    using System;
    using System.Windows.Data;
    using System.Windows.Media;

    public class StatusToBackgroundConverter : IValueConverter
    {
        /// <summary>
        /// There is one flashing color per converter instance, and every flashing brush this
        /// converter returns shares it.
        /// </summary>
        SushyFlashColor flashColor = new SushyFlashColor();

        public StatusToBackgroundConverter()
        {
            flashColor.DayFromColor = Colors.Red;
            flashColor.DayToColor = Colors.Transparent;
        }

        public object Convert(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws InvalidCastException unless value is a boxed int.
            int eStatus = (int) value;

            switch (eStatus)
            {
                case 0: // OK
                    return Brushes.Green;
                case 1: // NOK
                    return Brushes.Red;
                case 3: // NOK and flash
                    // The new brush is bound to CurrentColor, so it alternates between red and
                    // transparent with the flash clock.
                    SolidColorBrush scb = new SolidColorBrush();
                    Binding binding = new Binding();
                    binding.Source = flashColor ;
                    binding.Path = new System.Windows.PropertyPath("CurrentColor");
                    BindingOperations.SetBinding(scb, SolidColorBrush.ColorProperty, binding);
                    return scb;
                default: // unknown and wait for first status message
                    return Brushes.Gray;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
