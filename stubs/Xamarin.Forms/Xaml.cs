// Stand-in for Xamarin.Forms: the Xaml and PlatformConfiguration namespaces as the app's files use them (no XAML is loaded: the app builds its pages in code).
using System;

namespace Xamarin.Forms.Xaml
{
	public interface IMarkupExtension
	{
		object ProvideValue(IServiceProvider serviceProvider);
	}
}

namespace Xamarin.Forms.PlatformConfiguration
{
	public interface IConfigPlatform { }
}
