/*
 * Runs one shared blink clock for the UI and broadcasts each step to listeners. GetInstance
 * creates the single instance on first use. Its constructor starts an endlessly repeating
 * animation on the FlashOpacity dependency property. Each change reaches the static
 * ChangedCallBack, which raises FlashOpacityChangedEvent with the new value.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace OSDiag.Classes
{
    // broadcasts  
    public class FlashAnimationControllerManager : Animatable
    {
        private static FlashAnimationControllerManager _flashAnimationControllerManager = null;

        public delegate void FlashOpacityChangedHandler(double flashOpacityNewValue);
        public event FlashOpacityChangedHandler FlashOpacityChangedEvent;

        public static readonly DependencyProperty FlashOpacityProperty = DependencyProperty.Register("FlashOpacity", typeof(double), typeof(FlashAnimationControllerManager),
            new UIPropertyMetadata(0.0, new PropertyChangedCallback(ChangedCallBack)));

        private FlashAnimationControllerManager()
        {
            // Any failure while building or starting the animation is swallowed, which leaves
            // FlashOpacity at its default of 0.0 and raises no events.
            try
            {
                DoubleAnimationUsingKeyFrames anim = new DoubleAnimationUsingKeyFrames();
                anim.RepeatBehavior = RepeatBehavior.Forever;
                anim.Duration = TimeSpan.FromSeconds(1.0);
                // The discrete frames hold 0.0 for the first 500 ms and 1.0 for the next 500 ms,
                // and then the one-second cycle repeats, so the value flips twice per second.
                DiscreteDoubleKeyFrame keyFrame1 = new DiscreteDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0)));
                DiscreteDoubleKeyFrame keyFrame2 = new DiscreteDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500)));
                anim.KeyFrames.Add(keyFrame1);
                anim.KeyFrames.Add(keyFrame2);
                this.BeginAnimation(FlashOpacityProperty, anim);
            }
            catch (Exception)
            {
            }
        }

        public static FlashAnimationControllerManager GetInstance()
        {
            if (null == _flashAnimationControllerManager)
            {
                _flashAnimationControllerManager = new FlashAnimationControllerManager();
            }

            return _flashAnimationControllerManager;
        }

        /// <summary>
        /// Only clears the stored instance. The next GetInstance builds a new manager with its own
        /// animation, and listeners attached to the old one are not moved over.
        /// </summary>
        public static void ResetFlashAnimationControllerManager()
        {
            _flashAnimationControllerManager = null;
        }

        private static void ChangedCallBack(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (null == _flashAnimationControllerManager)
            {
                return;
            }

            double oldval = (double)e.OldValue;
            double newval = (double)e.NewValue;
            // Equal values are not forwarded, so listeners hear only the real flips between 0.0
            // and 1.0.
            if (oldval != newval)
            {
                _flashAnimationControllerManager.RaiseFlashOpacityChangedEvent(newval);
            }
        }

        private void RaiseFlashOpacityChangedEvent(double flashOpacityNewValue)
        {
            if (null != FlashOpacityChangedEvent)
            {
                FlashOpacityChangedEvent(flashOpacityNewValue);
            }
        }

        /// <summary>
        /// Returns the shared instance instead of a fresh object, so Freezable copies made by WPF
        /// resolve to the singleton.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            if (null == _flashAnimationControllerManager)
            {
                _flashAnimationControllerManager = new FlashAnimationControllerManager();
            }

            return _flashAnimationControllerManager;
        }
    }
}
