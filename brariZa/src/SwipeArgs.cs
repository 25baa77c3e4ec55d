/*
 * Carries the data of a swipe gesture, a direction that starts as None and a distance, and
 * declares the handler type for an asynchronous HTTP response.
 */
using System;

namespace brariZa
{
    /// <summary>
    /// Data of mcBaseControl.Swipe: the direction and the distance moved along it.
    /// </summary>
    public class SwipeArgs : EventArgs
    {
        /// <summary>
        /// A new instance names no direction until the raiser sets one.
        /// </summary>
        private mcBaseControl.SwipeDirection swipeDirection = mcBaseControl.SwipeDirection.None;
        private int swipeDelta;

        public mcBaseControl.SwipeDirection SwipeDirection
        {
            get { return swipeDirection; }
            set { swipeDirection = value; }
        }

        public int SwipeDelta
        {
            get { return swipeDelta; }
            set { swipeDelta = value; }
        }
    }

    public delegate void AsyncResponseEventHandler(object sender, AsyncHttpResponseObject ro);
}
