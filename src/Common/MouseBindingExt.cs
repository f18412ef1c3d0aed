/*
 * Lets XAML mouse bindings name the extra mouse buttons. The Gesture property uses a converter
 * that turns "XButton1" or "XButton2" into a MouseGestureExt and passes any other text to the
 * standard converter.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Markup;

namespace Common
{
	internal class MouseBindingExt : MouseBinding
	{
		[ValueSerializer(typeof(MouseGestureValueSerializer))]
		[TypeConverter(typeof(MouseGestureConverterExt))]
		public override InputGesture Gesture
		{
			get
			{
				return base.Gesture;
			}
			set
			{
				base.Gesture = value;
			}
		}
	}
	public class MouseGestureConverterExt : MouseGestureConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object source)
		{
			switch (source.ToString())
			{
				case "XButton1":
					return new MouseGestureExt(MouseButton.XButton1);
				case "XButton2":
					return new MouseGestureExt(MouseButton.XButton2);
			}
			return base.ConvertFrom(context, culture, source);
		}
	}
	public class MouseGestureExt : MouseGesture
	{
		private readonly MouseButton _mouseButton;

		public MouseGestureExt(MouseButton mouseButton)
		{
			_mouseButton = mouseButton;
		}

		/// <summary>
		/// Returns true only when the event comes from a mouse and the configured extra button is
		/// pressed at that moment. Any other button value never matches.
		/// </summary>
		public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
		{
			var mouse = inputEventArgs.Device as MouseDevice;
			if (mouse != null)
				switch (_mouseButton)
				{
					case MouseButton.XButton1:
						if (mouse.XButton1 == MouseButtonState.Pressed)
							return true;
						break;
					case MouseButton.XButton2:
						if (mouse.XButton2 == MouseButtonState.Pressed)
							return true;
						break;
				}
			return false;
		}
	}
}
