/*
 * Provides parts for customizing a PropertyGrid: a serializable text/value holder, a converter
 * that shows a fixed label in place of a multiline string, a modal editor that replaces the edited
 * value with a Yes/No answer, and an Int32 converter that reports failed conversions and keeps the
 * old value. The classes do not call one another.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;


namespace DeviceInstaller
{
	[Serializable()]
	public class MyOwnClass
	{
		int iValue;
		string sText;

		public MyOwnClass(string Text, int Value)
		{
			sText = Text;
			iValue = Value;
		}

		public int Value
		{
			get { return iValue; }
			set { iValue = value; }
		}

		public string Text
		{
			get { return sText; }
			set { sText = value; }
		}
	}

	public class MyStringConverter : MultilineStringConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context,
			System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Returned for any value and destination type, so the grid cell always shows this
			// label instead of the string's text.
			return "(My multiline string editor)";
		}
	}

	public class MyEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if (context != null && context.Instance != null)
			{
				if (!context.PropertyDescriptor.IsReadOnly)
				{
					// Modal gives the grid an ellipsis button for writable properties, while
					// read-only ones get no editor button.
					return UITypeEditorEditStyle.Modal;
				}
			}
			return UITypeEditorEditStyle.None;
		}

		[RefreshProperties(RefreshProperties.All)]
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			//If we do not have a context then stop here
			if (context == null || provider == null || context.Instance == null)
			{
				return base.EditValue(provider, value);
			}

			// Yes stores true and No stores false, so the result is a boxed bool whatever type the
			// incoming value had.
			if (MessageBox.Show("Please answer me", "Question", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// Populate value the appropriate way
				value = true;
			}
			else
			{
				// Populate value the appropriate way
				value = false;
			}
			return value;

		}
	}

	public class MyTypeConverter : Int32Converter
	{
		bool bMsgboxIsVisible = false;

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			try
			{  // This code performs the default Convert method.
				return base.ConvertFrom(context, culture, value);
			}
			catch (Exception e)
			{
				// We don't want to show the message many times.
				if (!bMsgboxIsVisible)
				{
					bMsgboxIsVisible = true;
					MessageBox.Show("Custom Message: " + e.Message, "Custom message");
				}

				// We must reset the catched value.
				bMsgboxIsVisible = false;

				// Returning the property's current value makes the grid keep it instead of taking
				// the input that failed to convert.
				return context.PropertyDescriptor.GetValue(context.Instance);
			}
		}
	}
}
