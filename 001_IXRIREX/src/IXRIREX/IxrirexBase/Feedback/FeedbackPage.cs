/*
 * Builds a feedback screen that steps through server-supplied questions one at a time, sharing a
 * single editor whose text is kept per question in the bound FeedbackViewModel's Answers array. On
 * each appearance it fetches the questions, sizes Answers to match, sorts by Order and shows the
 * first. The previous and next buttons move CurrentQuestionIdx and reload the editor from Answers.
 * Within this page, answers reach Answers only through the editor's Unfocused handler.
 * BindingContext must be a FeedbackViewModel, since the handlers cast it with as and use it
 * directly.
 */
using System;
using IXRIREX;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabsFormsMvvmBaseView = XLabs.Forms.Mvvm.BaseView;
using XLabsFormsControlsExtendedLabel = XLabs.Forms.Controls.ExtendedLabel;
using XLabsFormsControlsExtendedButton = XLabs.Forms.Controls.ExtendedButton;
using System.Linq;
using System.Collections.ObjectModel;

namespace IXRIREX
{
    public class FeedbackPage: XLabsFormsMvvmBaseView, IAnimationPage
    {
		private readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
		/// <summary>
		/// Indexes both questions and the view model's Answers, which hold the same count. Hiding
		/// the navigation buttons at either end keeps it within 0..Count-1.
		/// </summary>
		private int CurrentQuestionIdx = 0;

		/// <summary>
		/// Starts empty, so the Unfocused handler returns early until Appearing replaces this with
		/// the fetched list.
		/// </summary>
		private ObservableCollection<FeedbackQuestion> questions = new ObservableCollection<FeedbackQuestion>();

		public FeedbackPage(){
			#region Setup

			BackgroundColor = IxrirexConstants.appBackgroundColor;
			NavigationPage.SetHasNavigationBar(this, false);

			var PageCounter = new XLabsFormsControlsExtendedLabel
			{
				TextColor = IxrirexConstants.IXRIREX_GREEN,
                Text = "1 of 1",
                HorizontalOptions = LayoutOptions.Center,
            };

			var SendButton = new IxrirexIconButton
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Start,
				Text = "Send",
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
                FontSize = 16
			};
			// Resolved against BindingContext, so it binds to FeedbackViewModel.SaveCommand;
			// CancelButton binds to CloseCommand the same way.
			SendButton.SetBinding(Button.CommandProperty, "SaveCommand");

			var CancelButton = new IxrirexIconButton
            {
				VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                Text = "Cancel",
				TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
				FontSize = 16,
                BackgroundColor = Color.Transparent,
            };
			CancelButton.SetBinding(Button.CommandProperty, "CloseCommand");

			#endregion

			#region Feedback Questions
			var QuestionLabel = new XLabsFormsControlsExtendedLabel{
				FontSize = 18,
				TextColor = IxrirexConstants.IXRIREX_GREEN,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center
			};

			// The placeholder text doubles as a marker: an editor holding exactly this text counts
			// as unanswered, and the light grey colour marks it as a hint.
			var AnswerEditor = new IxrirexEditor
			{
				TextColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
				Text = "Answer goes here...",
				HeightRequest = 150
			};
			AnswerEditor.Unfocused += (sender, e) =>
			{
				// Blank input restores the placeholder, so the store below records null rather
				// than whitespace.
				if(string.IsNullOrWhiteSpace(AnswerEditor.Text))
				{
					AnswerEditor.TextColor = IxrirexConstants.IXRIREX_LIGHT_GREY;
					AnswerEditor.Text = "Answer goes here...";
				}

				// Nothing is stored before the questions load. Example: with three questions at
				// index 1, typing "Good" stores a Feedback with the second question's text in
				// Answers[1], while leaving it blank stores null, which SaveCommand skips.
				if (questions == null || questions.Count == 0)
					return;

				(BindingContext as FeedbackViewModel).Answers[CurrentQuestionIdx] = AnswerEditor.Text.Equals("Answer goes here...") ? null : new Feedback() { question = questions[CurrentQuestionIdx].Question, Answer = AnswerEditor.Text };
			};
			AnswerEditor.Focused += (sender, e) => 
			{
				AnswerEditor.TextColor = IxrirexConstants.IXRIREX_BLACK;

				// Clearing the hint lets the user type into an empty editor; a real answer typed
				// identical to the placeholder would also be treated as no answer.
				if(AnswerEditor.Text.Equals("Answer goes here...")){
					AnswerEditor.Text = "";
				}
			};

			var NextQuestionButton = new IxrirexIconButton
			{
				IconFontName = "Ionicons",
				Icon = "\uF3D6",
				IconColor = IxrirexConstants.IXRIREX_GREEN,
				IconSize = 50,
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};

			var PrevQuestionButton = new IxrirexIconButton
			{
				IconFontName = "Ionicons",
				Icon = "\uF3D5",
				IconColor = IxrirexConstants.IXRIREX_GREEN,
				IconSize = 50,
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				IsVisible = false
			};
			// These navigation handlers only read Answers; storing the current text is left to the
			// Unfocused handler.
			NextQuestionButton.Clicked += (sender, e) =>
			{	
				CurrentQuestionIdx += 1;

				if (questions[CurrentQuestionIdx] != null)
                {
                    QuestionLabel.Text = questions[CurrentQuestionIdx].Question;
					// The counter is 1-based: index 2 of five questions shows "3 of 5".
					PageCounter.Text = (CurrentQuestionIdx + 1) + " of " + questions.Count;

					FeedbackViewModel vm = (BindingContext as FeedbackViewModel);

					// A null slot means nothing was stored for this question, so the hint is shown
					// instead.
					if(vm.Answers[CurrentQuestionIdx] != null)
					{
						AnswerEditor.Text = vm.Answers[CurrentQuestionIdx].Answer;
					}
					else
					{
						AnswerEditor.TextColor = IxrirexConstants.IXRIREX_LIGHT_GREY;
						AnswerEditor.Text = "Answer goes here...";
					}
				}

				PrevQuestionButton.IsVisible = true;

				// Hiding Next at the last index stops the next click from moving past Count-1.
				if(CurrentQuestionIdx == questions.Count - 1)
				{
					NextQuestionButton.IsVisible = false;
					PrevQuestionButton.IsVisible = true;
				}
			};

			PrevQuestionButton.Clicked += (sender, e) =>
            {
				CurrentQuestionIdx -= 1;

                if (questions[CurrentQuestionIdx] != null)
                {
					PageCounter.Text = (CurrentQuestionIdx + 1) + " of " + questions.Count;
					QuestionLabel.Text = questions[CurrentQuestionIdx].Question;

					FeedbackViewModel vm = (BindingContext as FeedbackViewModel);

					if(vm.Answers[CurrentQuestionIdx] != null)
					{
						AnswerEditor.Text = vm.Answers[CurrentQuestionIdx].Answer;
					}
					else
					{
						AnswerEditor.TextColor = IxrirexConstants.IXRIREX_LIGHT_GREY;
                        AnswerEditor.Text = "Answer goes here...";
					}
				}

				NextQuestionButton.IsVisible = true;

				// Hiding Prev at index 0 stops the index from going negative.
				if(CurrentQuestionIdx == 0)
				{
					PrevQuestionButton.IsVisible = false;
					NextQuestionButton.IsVisible = true;
				}
			};

			#endregion

			#region Support Information

			var EmailSupportLabel = new XLabsFormsControlsExtendedButton
			{
				Text = "Email: support@feedback-desk.example",
                FontSize = 12,
				TextColor = IxrirexConstants.IXRIREX_GREEN,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Center,
				BorderColor = Color.Transparent,
			};
			EmailSupportLabel.Clicked += (sender, e) => {
				// Opens the platform mail composer with a prefilled subject through a mailto URI.
				Device.OpenUri(new Uri("mailto:support@feedback-desk.example?bcc=noreply@feedback-desk.example&subject=App Feedback"));
			};

			var TextSupportLabel = new XLabsFormsControlsExtendedButton
			{
				Text = "(555) 010-0199",
				FontSize = 12,
				TextColor = IxrirexConstants.IXRIREX_GREEN,
                BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Center,
                BorderColor = Color.Transparent,
			};
			TextSupportLabel.Clicked += (sender, e) => {
				// Opens a telephone URI for the number shown on the button.
				Device.OpenUri(new Uri("telprompt://5550100199"));
			};
			#endregion
			#region Content

			var HeaderLayout = new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness(0),
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				Children =
				{
					new StackLayout
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = IxrirexConstants.ToPixels(38)
					},
					new StackLayout
					{
						Padding = new Thickness(10, 0, 10, 0),
						Spacing = 15,
						BackgroundColor = Color.Transparent,
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.Start,
						HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
						Children =
						{
							CancelButton,
							new XLabsFormsControlsExtendedLabel
							{
								FontFamily = IxrirexConstants.IXRIREX_FONT,
								Text = "FEEDBACK",
								FontAttributes = FontAttributes.Bold,
								TextColor = Color.White,
								FontSize = 20,
								HorizontalOptions = LayoutOptions.CenterAndExpand,
								VerticalOptions = LayoutOptions.CenterAndExpand
							},
							SendButton	
						}
					}
				}
			};

			var FeedbackLayout = new StackLayout
			{
				Padding = new Thickness(10),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = 
				{
					QuestionLabel,
					new Frame
					{
						HasShadow = false,
						Padding = 0,
						OutlineColor = IxrirexConstants.IXRIREX_GREEN,
						Content = AnswerEditor
					},
					EmailSupportLabel,
					TextSupportLabel
				}
			};

			var InputLayout = new StackLayout{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					HeaderLayout,
					PageCounter,
					FeedbackLayout,
					new StackLayout
					{
						Padding = new Thickness(10, 0, 10, 0),
                        Orientation = StackOrientation.Horizontal,
						Children = 
						{
							PrevQuestionButton,
							NextQuestionButton
						}
					}
				}
			};
			#endregion

			Content = new ScrollView
			{
				Content = InputLayout
			};

			// Both buttons stay hidden while questions load, so no navigation happens on an empty
			// list.
			Appearing += async (object sender, EventArgs e) => {

				NextQuestionButton.IsVisible = false;
				PrevQuestionButton.IsVisible = false;

				questions = await RestClient.GetFeedbackQuestions();

				if(questions != null && questions.Count > 0)
				{
					(BindingContext as FeedbackViewModel).Answers = new Feedback[questions.Count];
					// Sorts ascending by Order: Orders 3, 1, 2 show the Order 1 question first.
					// OrderBy is stable, so equal Orders keep their fetched order.
					questions = new ObservableCollection<FeedbackQuestion>(questions.OrderBy(F => F.Order));
					PageCounter.Text = (CurrentQuestionIdx + 1) + " of " + questions.Count;
					QuestionLabel.Text = questions[CurrentQuestionIdx].Question;

					// With a single question, Next stays hidden, and Prev is always hidden at
					// index 0.
					if (questions.Count > 1)
					{
						NextQuestionButton.IsVisible = true;
					}
				}
			};

			// Resetting the index to 0 makes the next appearance start at the first question; the
			// editor is cleared to empty rather than to the placeholder.
			Disappearing += (sender, e) => {
				CurrentQuestionIdx = 0;
				AnswerEditor.Text = "";
				GC.Collect();
			};
		}

        /// <summary>
        /// Each read builds a new animation: a short slide in from the bottom.
        /// </summary>
        public IPageAnimation PageAnimation {
			get {
				return new SlidePageAnimation {
					Duration = AnimationDuration.Short,
					Subtype = AnimationSubtype.FromBottom
				};
			}
		}
    }
}
