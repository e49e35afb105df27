/*
 * Builds the card control by creating its empty button collection, then loading its component
 * layout.
 */
using PrinoVex.Interfaces;
using System.Net.Http;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
	public SytarexCardControl()
	{
		_SytarexButtons = new();
		InitializeComponent();
	}
}
