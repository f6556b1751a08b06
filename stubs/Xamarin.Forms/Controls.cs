// Stand-in for Xamarin.Forms: the controls (Label, Button, Image, BoxView, Entry, Editor, SearchBar, Slider, ProgressBar, ActivityIndicator, WebView) with their bindable properties and events. The host acts on them through SendClicked, SendCompleted, Focus/Unfocus and by setting Text/Value.
using System;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string oldTextValue, string newTextValue)
		{
			OldTextValue = oldTextValue;
			NewTextValue = newTextValue;
		}

		public string NewTextValue { get; }
		public string OldTextValue { get; }
	}

	public class ValueChangedEventArgs : EventArgs
	{
		public ValueChangedEventArgs(double oldValue, double newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public double NewValue { get; }
		public double OldValue { get; }
	}

	public sealed class Keyboard
	{
		readonly string _name;

		Keyboard(string name)
		{
			_name = name;
		}

		public static Keyboard Default { get; } = new Keyboard("Default");
		public static Keyboard Email { get; } = new Keyboard("Email");
		public static Keyboard Telephone { get; } = new Keyboard("Telephone");
		public static Keyboard Url { get; } = new Keyboard("Url");

		public override string ToString() => _name;
	}

	// The text properties the text controls share, made per control type as Forms does.
	static class TextProps
	{
		internal static BindableProperty Text<T>(BindingMode mode = BindingMode.OneWay, BindableProperty.BindingPropertyChangedDelegate changed = null) =>
			BindableProperty.Create("Text", typeof(string), typeof(T), null, mode, propertyChanged: changed);
		internal static BindableProperty TextColor<T>() => BindableProperty.Create("TextColor", typeof(Color), typeof(T), Color.Default);
		internal static BindableProperty FontSize<T>() => BindableProperty.Create("FontSize", typeof(double), typeof(T), -1d);
		internal static BindableProperty FontFamily<T>() => BindableProperty.Create("FontFamily", typeof(string), typeof(T), null);
		internal static BindableProperty FontAttributes<T>() => BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(T), Xamarin.Forms.FontAttributes.None);
		internal static BindableProperty Alignment<T>(string name) => BindableProperty.Create(name, typeof(TextAlignment), typeof(T), TextAlignment.Start);
		internal static BindableProperty Placeholder<T>() => BindableProperty.Create("Placeholder", typeof(string), typeof(T), null);
		internal static BindableProperty PlaceholderColor<T>() => BindableProperty.Create("PlaceholderColor", typeof(Color), typeof(T), Color.Default);
	}

	public class Label : View
	{
		public static readonly BindableProperty TextProperty = TextProps.Text<Label>();
		public static readonly BindableProperty TextColorProperty = TextProps.TextColor<Label>();
		public static readonly BindableProperty FontSizeProperty = TextProps.FontSize<Label>();
		public static readonly BindableProperty FontFamilyProperty = TextProps.FontFamily<Label>();
		public static readonly BindableProperty FontAttributesProperty = TextProps.FontAttributes<Label>();
		public static readonly BindableProperty HorizontalTextAlignmentProperty = TextProps.Alignment<Label>("HorizontalTextAlignment");
		public static readonly BindableProperty VerticalTextAlignmentProperty = TextProps.Alignment<Label>("VerticalTextAlignment");
		public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create("LineBreakMode", typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
		public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
		public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
		public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
		public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
	}

	public class Button : View
	{
		public static readonly BindableProperty TextProperty = TextProps.Text<Button>();
		public static readonly BindableProperty TextColorProperty = TextProps.TextColor<Button>();
		public static readonly BindableProperty FontSizeProperty = TextProps.FontSize<Button>();
		public static readonly BindableProperty FontFamilyProperty = TextProps.FontFamily<Button>();
		public static readonly BindableProperty FontAttributesProperty = TextProps.FontAttributes<Button>();
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(Button), Color.Default);
		public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(double), typeof(Button), -1d);
		public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(int), typeof(Button), -1);
		public static readonly BindableProperty ImageProperty = BindableProperty.Create("Image", typeof(FileImageSource), typeof(Button), null);
		public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(Button), null,
			propertyChanging: (b, o, n) => { if (o is ICommand c) c.CanExecuteChanged -= ((Button)b).OnCanExecuteChanged; },
			propertyChanged: (b, o, n) => ((Button)b).OnCommandChanged());
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(Button), null,
			propertyChanged: (b, o, n) => ((Button)b).UpdateCanExecute());

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
		public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
		public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
		public int BorderRadius { get => (int)GetValue(BorderRadiusProperty); set => SetValue(BorderRadiusProperty, value); }
		public FileImageSource Image { get => (FileImageSource)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }
		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

		public event EventHandler Clicked;

		// Host entry point: the user clicked the button (nothing happens while it is disabled).
		public void SendClicked()
		{
			// Unlike Forms, whose SendClicked neither tests IsEnabled nor posts to another thread,
			// this stub drops the click when the button is disabled. Otherwise it runs Command and
			// then Clicked inside Device.OnUiThread, in the same order as Forms. IsEnabled is also
			// the value UpdateCanExecute writes from Command.CanExecute, so a command that cannot
			// execute makes every SendClicked a no-op.
			if (!IsEnabled)
				return;
			Device.OnUiThread(() =>
			{
				Command?.Execute(CommandParameter);
				Clicked?.Invoke(this, EventArgs.Empty);
			});
		}

		void OnCommandChanged()
		{
			if (Command != null)
				Command.CanExecuteChanged += OnCanExecuteChanged;
			UpdateCanExecute();
		}

		void OnCanExecuteChanged(object sender, EventArgs e) => UpdateCanExecute();

		void UpdateCanExecute()
		{
			if (Command != null)
				SetValueCore(IsEnabledProperty, Command.CanExecute(CommandParameter));
		}
	}

	public class Image : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image), null);
		public static readonly BindableProperty AspectProperty = BindableProperty.Create("Aspect", typeof(Aspect), typeof(Image), Aspect.AspectFit);

		public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
		public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
	}

	public class BoxView : View
	{
		public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(BoxView), Color.Default);

		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
	}

	public class InputView : View
	{
		public static readonly BindableProperty KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(InputView), Keyboard.Default);

		public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
	}

	public class Entry : InputView
	{
		public static readonly BindableProperty TextProperty = TextProps.Text<Entry>(BindingMode.TwoWay, (b, o, n) => ((Entry)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
		public static readonly BindableProperty TextColorProperty = TextProps.TextColor<Entry>();
		public static readonly BindableProperty FontSizeProperty = TextProps.FontSize<Entry>();
		public static readonly BindableProperty FontFamilyProperty = TextProps.FontFamily<Entry>();
		public static readonly BindableProperty FontAttributesProperty = TextProps.FontAttributes<Entry>();
		public static readonly BindableProperty HorizontalTextAlignmentProperty = TextProps.Alignment<Entry>("HorizontalTextAlignment");
		public static readonly BindableProperty PlaceholderProperty = TextProps.Placeholder<Entry>();
		public static readonly BindableProperty PlaceholderColorProperty = TextProps.PlaceholderColor<Entry>();
		public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create("IsPassword", typeof(bool), typeof(Entry), false);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
		public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
		public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
		public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
		public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
		public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler Completed;

		// Host entry point: the user pressed the return key.
		public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
	}

	public class Editor : InputView
	{
		public static readonly BindableProperty TextProperty = TextProps.Text<Editor>(BindingMode.TwoWay, (b, o, n) => ((Editor)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
		public static readonly BindableProperty TextColorProperty = TextProps.TextColor<Editor>();
		public static readonly BindableProperty FontSizeProperty = TextProps.FontSize<Editor>();
		public static readonly BindableProperty FontFamilyProperty = TextProps.FontFamily<Editor>();
		public static readonly BindableProperty FontAttributesProperty = TextProps.FontAttributes<Editor>();
		public static readonly BindableProperty PlaceholderProperty = TextProps.Placeholder<Editor>();

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
		public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }

		public event EventHandler<TextChangedEventArgs> TextChanged;
	}

	public class SearchBar : View
	{
		public static readonly BindableProperty TextProperty = TextProps.Text<SearchBar>(BindingMode.TwoWay, (b, o, n) => ((SearchBar)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
		public static readonly BindableProperty TextColorProperty = TextProps.TextColor<SearchBar>();
		public static readonly BindableProperty FontSizeProperty = TextProps.FontSize<SearchBar>();
		public static readonly BindableProperty FontFamilyProperty = TextProps.FontFamily<SearchBar>();
		public static readonly BindableProperty FontAttributesProperty = TextProps.FontAttributes<SearchBar>();
		public static readonly BindableProperty HorizontalTextAlignmentProperty = TextProps.Alignment<SearchBar>("HorizontalTextAlignment");
		public static readonly BindableProperty PlaceholderProperty = TextProps.Placeholder<SearchBar>();
		public static readonly BindableProperty PlaceholderColorProperty = TextProps.PlaceholderColor<SearchBar>();
		public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create("SearchCommand", typeof(ICommand), typeof(SearchBar), null);
		public static readonly BindableProperty SearchCommandParameterProperty = BindableProperty.Create("SearchCommandParameter", typeof(object), typeof(SearchBar), null);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
		public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
		public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
		public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
		public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
		public ICommand SearchCommand { get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }
		public object SearchCommandParameter { get => GetValue(SearchCommandParameterProperty); set => SetValue(SearchCommandParameterProperty, value); }

		public event EventHandler<TextChangedEventArgs> TextChanged;
		/// <summary>
		/// Forms raises SearchButtonPressed from the search bar's OnSearchButtonPressed, after
		/// executing SearchCommand with SearchCommandParameter if it can execute. This stub has no
		/// such entry point, so the host can never raise SearchButtonPressed, and SearchCommand is
		/// never executed.
		/// </summary>
		public event EventHandler SearchButtonPressed;
	}

	public class Slider : View
	{
		/// <summary>
		/// Unlike Forms, which throws ArgumentException when Minimum is not below Maximum, this
		/// stub accepts any bounds. A change to either bound re-sets Value so the coercion runs
		/// again and ValueChanged fires if the value moved: with Value 0.8, setting Maximum to 0.5
		/// gives Value 0.5. If the bounds cross, the coercion returns Maximum: with Minimum 2,
		/// Maximum 1 and a value of 0.5, Math.Max(2, 0.5) gives 2 and Math.Min(1, 2) gives 1.
		/// </summary>
		public static readonly BindableProperty MinimumProperty = BindableProperty.Create("Minimum", typeof(double), typeof(Slider), 0d,
			propertyChanged: (b, o, n) => b.SetValueCore(ValueProperty, ((Slider)b).Value));
		public static readonly BindableProperty MaximumProperty = BindableProperty.Create("Maximum", typeof(double), typeof(Slider), 1d,
			propertyChanged: (b, o, n) => b.SetValueCore(ValueProperty, ((Slider)b).Value));
		public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(double), typeof(Slider), 0d, BindingMode.TwoWay,
			coerceValue: (b, v) => Math.Min(((Slider)b).Maximum, Math.Max(((Slider)b).Minimum, (double)v)),
			propertyChanged: (b, o, n) => ((Slider)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)));

		public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
		public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
		public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

		public event EventHandler<ValueChangedEventArgs> ValueChanged;
	}

	public class ProgressBar : View
	{
		public static readonly BindableProperty ProgressProperty = BindableProperty.Create("Progress", typeof(double), typeof(ProgressBar), 0d,
			coerceValue: (b, v) => Math.Min(1, Math.Max(0, (double)v)));

		public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
	}

	public class ActivityIndicator : View
	{
		public static readonly BindableProperty IsRunningProperty = BindableProperty.Create("IsRunning", typeof(bool), typeof(ActivityIndicator), false);
		public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(ActivityIndicator), Color.Default);

		public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
	}

	public abstract class WebViewSource : BindableObject
	{
		public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
	}

	public class UrlWebViewSource : WebViewSource
	{
		public static readonly BindableProperty UrlProperty = BindableProperty.Create("Url", typeof(string), typeof(UrlWebViewSource), null);

		public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
	}

	public class HtmlWebViewSource : WebViewSource
	{
		public static readonly BindableProperty HtmlProperty = BindableProperty.Create("Html", typeof(string), typeof(HtmlWebViewSource), null);
		public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create("BaseUrl", typeof(string), typeof(HtmlWebViewSource), null);

		public string Html { get => (string)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
		public string BaseUrl { get => (string)GetValue(BaseUrlProperty); set => SetValue(BaseUrlProperty, value); }
	}

	public class WebView : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(WebViewSource), typeof(WebView), null);

		public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
	}
}
