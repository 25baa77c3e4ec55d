/*
 * Carries a slide position and a swipe direction as a mutable pair of values.
 */
using System;

namespace brariZa
{
	public class SlideArgs
	{
		public static readonly SwipeArgs Empty;

		private Int32 _SlidePos = 0;
		private mcBaseControl.SwipeDirection _SlideDir = mcBaseControl.SwipeDirection.None;

		/// <summary>
		/// The parameterless form starts at position 0 moving Left, so the field initializer's None
		/// is always overwritten by one of the constructors.
		/// </summary>
		public SlideArgs()
			: this(0, mcBaseControl.SwipeDirection.Left)
		{
		}

		public SlideArgs(Int32 SlidePos, mcBaseControl.SwipeDirection SlideDirection)
		{
			this._SlidePos = SlidePos;
			this._SlideDir = SlideDirection;
		}

		public mcBaseControl.SwipeDirection SlideDirection
		{
			set
			{
				this._SlideDir = value;
			}
			get
			{
				return this._SlideDir;
			}
		}

		public Int32 SlidePos
		{
			set
			{
				this._SlidePos = value;
			}
			get
			{
				return this._SlidePos;
			}
		}
	}
}
