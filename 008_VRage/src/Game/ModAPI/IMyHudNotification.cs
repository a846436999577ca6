/*
 * HUD notification with text, font and alive time, which is shown, hidden and reset through
 * explicit calls.
 */
using VRage.Utils;

namespace VRage.Game.ModAPI
{
	public interface IMyHudNotification
	{
		string Text
		{
			get; set;
		}

		MyStringHash Font
		{
			get; set;
		}

		int AliveTime
		{
			get; set;
		}

		void Show();

		void Hide();

		void ResetAliveTime();
	}
}
