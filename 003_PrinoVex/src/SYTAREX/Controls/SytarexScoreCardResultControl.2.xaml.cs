/*
 * Builds a one-row card grid in code; its label, buttons and score label bind to the control's own
 * properties, sharing the second column.
 */
using CommunityToolkit.Maui.Converters;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexScoreCardResultControl : Grid
{
	private SytarexScoreCardResultControl SytarexScoreCardResultControlCtrl;
	private Button ButtonHandOut;
	private Label LabelScore;
	private Button ButtonPrintAgain;

	public SytarexScoreCardResultControl()
	{
        InitializeComponent();

		// Replaces the dictionary set in InitializeComponent with a new one holding the same
		// converter.
		Resources = new ResourceDictionary();
		Resources.Add("InvertedBoolConverter", new InvertedBoolConverter());
    }

	private void InitializeComponent()
	{
		SytarexScoreCardResultControlCtrl = this;

		Resources = new ResourceDictionary();
		Resources.Add("InvertedBoolConverter", new InvertedBoolConverter());

		Grid.SetColumnSpan(this, 2);
		SetBinding(BackgroundColorProperty, new Binding("CardColor", source: this));

		RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
		ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

		var cardLabel = new Label();
		Grid.SetRow(cardLabel, 0);
		cardLabel.SetBinding(Grid.ColumnProperty, new Binding("ColumnPosition1", source: this));
		cardLabel.SetBinding(Label.TextProperty, new Binding("CardText", source: this));
		cardLabel.SetBinding(View.HorizontalOptionsProperty, new Binding("CardPosition1", source: this));
		Children.Add(cardLabel);

		ButtonHandOut = new Button { StyleId = "ButtonHandOut" };
		Grid.SetRow(ButtonHandOut, 0);
		ButtonHandOut.SetBinding(Grid.ColumnProperty, new Binding("ColumnPosition2", source: this));
		ButtonHandOut.Text = "Kaart uitgeven";
		ButtonHandOut.Clicked += ButtonHandOut_Clicked;
		ButtonHandOut.SetBinding(View.HorizontalOptionsProperty, new Binding("CardPosition2", source: this));
		ButtonHandOut.SetBinding(VisualElement.IsVisibleProperty, new Binding("ButtonHandOutIsVisible", source: this));
		Children.Add(ButtonHandOut);

		LabelScore = new Label { StyleId = "LabelScore" };
		Grid.SetRow(LabelScore, 0);
		LabelScore.SetBinding(Grid.ColumnProperty, new Binding("ColumnPosition2", source: this));
		LabelScore.SetBinding(Label.TextProperty, new Binding("SytarexScore.ScoreText", source: this));
		LabelScore.VerticalOptions = LayoutOptions.Center;
		LabelScore.FontSize = 25d;
		LabelScore.FontAttributes = FontAttributes.Bold;
		LabelScore.SetBinding(View.HorizontalOptionsProperty, new Binding("CardPosition2", source: this));
		LabelScore.SetBinding(VisualElement.IsVisibleProperty, new Binding("LabelScoreIsVisible", source: this));
		Children.Add(LabelScore);

		ButtonPrintAgain = new Button { StyleId = "ButtonPrintAgain" };
		Grid.SetRow(ButtonPrintAgain, 0);
		ButtonPrintAgain.SetBinding(Grid.ColumnProperty, new Binding("ColumnPosition2", source: this));
		ButtonPrintAgain.Text = "Print opnieuw";
		ButtonPrintAgain.Clicked += ButtonPrintAgain_Clicked;
		ButtonPrintAgain.SetBinding(View.HorizontalOptionsProperty, new Binding("CardPosition2", source: this));
		ButtonPrintAgain.SetBinding(VisualElement.IsVisibleProperty, new Binding("ButtonPrintAgainIsVisible", source: this));
		Children.Add(ButtonPrintAgain);
	}
}
