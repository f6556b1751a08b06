using Xamarin.Forms;

namespace IXRIREX
{
	/// <summary>
	/// A text row with a check mark: each tap switches Checked before Tapped is raised.
	/// </summary>
	public class CheckboxCell : TextCell
	{
		public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked), typeof(bool), typeof(CheckboxCell), false);

		public bool Checked
		{
			get { return (bool)GetValue(CheckedProperty); }
			set { SetValue(CheckedProperty, value); }
		}

		public CheckboxCell(bool isChecked)
		{
			Checked = isChecked;
		}

		protected override void OnTapped()
		{
			Checked = !Checked;
			base.OnTapped();
		}
	}
}
