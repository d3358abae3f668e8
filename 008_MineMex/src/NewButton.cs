using System;
using System.Drawing;
using System.Windows.Forms;

namespace MineMex
{
	/// <summary>
	/// A button that stays down after a click and comes up again on the next one, as the capture
	/// window's Live button (button3) shows whether the wireless sources are listening.
	/// </summary>
	public class NewButton : Button
	{
		public enum ODButtonState
		{
			Normal,
			Pressed
		}

		public ODButtonState _buttonState = ODButtonState.Normal;

		protected override void OnClick(EventArgs e)
		{
			_buttonState = _buttonState == ODButtonState.Pressed ? ODButtonState.Normal : ODButtonState.Pressed;
			BackColor = _buttonState == ODButtonState.Pressed ? SystemColors.ControlDark : SystemColors.Control;
			base.OnClick(e);
		}
	}
}
