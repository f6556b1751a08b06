// Stand-in for TwinTechs: the fast controls (TwinTechs.Controls: FastCell, FastImage, FastCellCache, PageViewContainer), without native renderers.
using Xamarin.Forms;

namespace TwinTechs.Controls
{
	/// <summary>A cell whose InitializeCell builds its view once (in PrepareCell, or when it first gets a binding context) and whose SetupCell runs for every binding context (isRecycled after the first).</summary>
	public abstract class FastCell : ViewCell
	{
		public bool IsInitialized { get; private set; }

		public void PrepareCell()
		{
			if (IsInitialized)
				return;
			InitializeCell();
			IsInitialized = true;
			if (BindingContext != null)
				SetupCell(false);
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (IsInitialized)
				SetupCell(true);
			else
				PrepareCell();
		}

		protected abstract void InitializeCell();

		protected abstract void SetupCell(bool isRecycled);
	}

	/// <summary>An image loaded from ImageUrl (which also sets Source).</summary>
	public class FastImage : Image
	{
		public static readonly BindableProperty ImageUrlProperty = BindableProperty.Create(nameof(ImageUrl), typeof(string), typeof(FastImage), null,
			propertyChanged: (bindable, oldValue, newValue) => ((FastImage)bindable).Source = (string)newValue);

		public string ImageUrl
		{
			get { return (string)GetValue(ImageUrlProperty); }
			set { SetValue(ImageUrlProperty, value); }
		}
	}

	/// <summary>The cache of native cells; cells here are plain Forms cells, so it holds nothing.</summary>
	public class FastCellCache
	{
		public static readonly FastCellCache Instance = new FastCellCache();
	}

	/// <summary>A view that shows a page (Content) inside another page.</summary>
	public class PageViewContainer : View
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(Page), typeof(PageViewContainer), null,
			propertyChanged: (bindable, oldValue, newValue) => ((PageViewContainer)bindable).OnContentChanged((Page)oldValue, (Page)newValue));

		public Page Content
		{
			get { return (Page)GetValue(ContentProperty); }
			set { SetValue(ContentProperty, value); }
		}

		void OnContentChanged(Page oldPage, Page newPage)
		{
			if (oldPage != null)
				oldPage.Parent = null;
			if (newPage != null)
				newPage.Parent = this;
		}
	}
}
