/*
 * Builds a SeekBarLimitedTouchArea with a counting listener inside a dialog on the UI thread, then
 * sends it raw touch events at the bar's vertical middle. A down and up far from the thumb must
 * change nothing. A down on the thumb at x 0, then a move to x 300 with a y above the bar, must
 * still move the progress and report one start and one stop of tracking. The dialog is dismissed
 * before the final asserts, so a failing assert does not leave it open.
 */
using Android.App;
using Android.Testing;
using Android.Views;
using Android.Widget;
using FenlaVio.Droid.UI.Custom;
using Xunit;

namespace FenlaVio.Droid.Tests
{
    /// <summary>The smile-design slider (SeekBarLimitedTouchArea) on the started app, driven by touches.</summary>
    [Collection("app")]
    public class SliderTests
    {
        /// <summary>
        /// Counts only tracking starts and stops; the test reads Progress directly instead of
        /// counting progress changes.
        /// </summary>
        class Listener : SeekBar.IOnSeekBarChangeListener
        {
            public int Starts, Stops;
            public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser) { }
            public void OnStartTrackingTouch(SeekBar seekBar) => Starts++;
            public void OnStopTrackingTouch(SeekBar seekBar) => Stops++;
        }

        [Fact]
        public void DragFromTheThumbGoesOnWhenTheFingerDriftsOffIt()
        {
            var listener = new Listener();
            // View and dialog are created on the UI thread, and the tuple hands both back so later
            // steps can read the bar and dismiss the dialog.
            var (dialog, bar) = Device.Run(() =>
            {
                // Progress starts at 0, so the thumb sits at the left end: x 0 is on it and x 900
                // is far from it.
                var slider = new SeekBarLimitedTouchArea(Device.CurrentActivity, null) { Max = 10000 };
                slider.SetOnSeekBarChangeListener(listener);
                var sheet = new Dialog(Device.CurrentActivity);
                sheet.SetContentView(slider);
                sheet.Show();
                return (sheet, slider);
            });
            // Waits for layout so Height is set before the middle row is computed.
            Device.WaitIdle();
            var middle = Device.Run(() => bar.Height / 2f);

            // A touch far from the thumb is refused; one on the thumb starts a drag that ends above the bar.
            Device.Send(bar, MotionEvent.Obtain(0, 0, MotionEventActions.Down, 900, middle, 0));
            Device.Send(bar, MotionEvent.Obtain(0, 50, MotionEventActions.Up, 900, middle, 0));
            // Starts and progress are checked together; both still at zero shows the far touch was
            // refused.
            Assert.Equal((0, 0), (listener.Starts, Device.Run(() => bar.Progress)));
            Device.Send(bar, MotionEvent.Obtain(100, 100, MotionEventActions.Down, 0, middle, 0));
            // y -40 is above the bar's top, so the finger has left the thumb yet the drag must go
            // on.
            Device.Send(bar, MotionEvent.Obtain(100, 116, MotionEventActions.Move, 300, -40, 0));
            Device.Send(bar, MotionEvent.Obtain(100, 132, MotionEventActions.Up, 300, -40, 0));
            // Read on the UI thread before the dialog is dismissed.
            var progress = Device.Run(() => bar.Progress);
            Device.Run(() => dialog.Dismiss());

            Assert.True(progress > 0);
            Assert.Equal((1, 1), (listener.Starts, listener.Stops));
        }
    }
}
