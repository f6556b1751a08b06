// Stand-in for namespaces the Android head imports but takes nothing from (Android.Runtime, Android.Provider's ContactsContract,
// Android.Support, TwinTechs' Android namespaces, Plugin.CurrentActivity). A namespace exists only through a type, so each holds one.

namespace Android.Runtime
{
	static class NamespaceMarker
	{
	}
}

namespace Android.Provider
{
	public static class ContactsContract
	{
	}
}

namespace Android.Support.V4.Content
{
	static class NamespaceMarker
	{
	}
}

namespace Android.Support.V7.Widget
{
	static class NamespaceMarker
	{
	}
}

namespace TwinTechs.Virtualisation
{
	static class NamespaceMarker
	{
	}
}

namespace TwinTechsForms.Handlers
{
	static class NamespaceMarker
	{
	}
}

namespace Plugin.CurrentActivity
{
	static class NamespaceMarker
	{
	}
}
