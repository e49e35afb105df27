/*
 * Content view whose constructor only loads its declared layout.
 */
namespace PrinoVex.Controls;

public partial class ActionTile : ContentView
{
	public ActionTile()
	{
		InitializeComponent();
	}
}
