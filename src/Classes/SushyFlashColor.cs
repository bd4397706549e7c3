/*
 * Produces a color that blinks in step with the shared flash clock. The constructor binds
 * CurrentColor through a MultiBinding to the four day and night color properties and to
 * FlashOpacity of a new FlashAnimationController. Whenever one of those sources raises
 * PropertyChanged, the private converter runs again and writes the chosen color into CurrentColor,
 * which brushes can bind to.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace OSDiag.Classes
{
    public class SushyFlashColor : DependencyObject, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Transparent is the value until the MultiBinding first produces a color.
        /// </summary>
        public static readonly DependencyProperty CurrentColorProperty = DependencyProperty.Register("CurrentColor", typeof(Color), typeof(SushyFlashColor), new UIPropertyMetadata(Colors.Transparent));

        private Color dayFromColor;
        private Color dayToColor;

        private Color nightFromColor;
        private Color nightToColor;

        public SushyFlashColor()
        {
            DoBinding();
        }

        private void DoBinding()
        {
            Binding BindingDayFromParameter1 = new Binding();
            BindingDayFromParameter1.Source = this;
            BindingDayFromParameter1.Path = new PropertyPath("DayFromColor");

            Binding BindingNightFromParameter2 = new Binding();
            BindingNightFromParameter2.Source = this;
            BindingNightFromParameter2.Path = new PropertyPath("NightFromColor");

            Binding BindingDayToParameter3 = new Binding();
            BindingDayToParameter3.Source = this;
            BindingDayToParameter3.Path = new PropertyPath("DayToColor");

            Binding BindingNightToParameter4 = new Binding();
            BindingNightToParameter4.Source = this;
            BindingNightToParameter4.Path = new PropertyPath("NightToColor");

            Binding BindingFlashOpacityParameter5 = new Binding();
            // GetInstance returns a new controller on each call, so every SushyFlashColor gets its
            // own listener on the shared manager.
            BindingFlashOpacityParameter5.Source = FlashAnimationController.GetInstance();
            BindingFlashOpacityParameter5.Path = new PropertyPath("FlashOpacity");


            MultiBinding mb = new MultiBinding();
            mb.Bindings.Add(BindingDayFromParameter1);
            mb.Bindings.Add(BindingNightFromParameter2);
            mb.Bindings.Add(BindingDayToParameter3);
            mb.Bindings.Add(BindingNightToParameter4);
            mb.Bindings.Add(BindingFlashOpacityParameter5);

            mb.Converter = new SushyFlashColorConverter(); 
            // The object itself is passed as the converter parameter, so Convert reads the colors
            // straight from its properties instead of from values[0] to values[3].
            mb.ConverterParameter = this; 
            BindingOperations.SetBinding(this, CurrentColorProperty, mb); 
        }

        public Color DayFromColor
        {
            get { return dayFromColor; }
            set { dayFromColor = value; RaiseNotifyPropertyChanged("DayFromColor"); }
        }

        public Color DayToColor
        {
            get { return dayToColor; }
            set { dayToColor = value; RaiseNotifyPropertyChanged("DayToColor"); }
        }

        public Color NightFromColor
        {
            get { return nightFromColor; }
            set { nightFromColor = value; RaiseNotifyPropertyChanged("NightFromColor"); }
        }

        public Color NightToColor
        {
            get { return nightToColor; }
            set { nightToColor = value; RaiseNotifyPropertyChanged("NightToColor"); }
        }

        public Color CurrentColor
        {
            get { return (Color)GetValue(CurrentColorProperty); }
            // The MultiBinding is the writer of this property; calling SetValue here would replace
            // that binding with a fixed local value.
            internal set { SetValue(CurrentColorProperty, value); }
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaiseNotifyPropertyChanged(string strProperty)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(strProperty));
            }
        }
        #endregion

        // binds the flashing to dependend objects
        private class SushyFlashColorConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Index 4 is the FlashOpacity binding because it was added fifth in DoBinding;
                // changing the order of the Bindings.Add calls breaks this cast.
                double flashOpacityParameter5 = (double)values[4];
                SushyFlashColor me = parameter as SushyFlashColor;
                // Example: an opacity of 1.0 during the second half of each cycle gives
                // DayToColor, and an opacity of 0.0 gives DayFromColor.
                if (flashOpacityParameter5 > 0.01)
                {
                    return me.DayToColor;
                }
                else
                {
                    return me.DayFromColor;
                }
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                // Conversion back is not supported, so the binding works in one direction only.
                throw new NotSupportedException();
            }
        }
    }
}
