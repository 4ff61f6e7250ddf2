/*
 * Exposes half of the control's rendered width and height as the size for its content.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelvoNor.Controls
{
	public partial class StackCornerControl : UserControl
	{
		public StackCornerControl()
		{
			InitializeComponent();
		}
		
		public double ContentWidth
		{
			get { return this.ActualWidth / 2; }
		}
		
		public double ContentHeight
		{
			get { return this.ActualHeight / 2; }
		}
	}
}
