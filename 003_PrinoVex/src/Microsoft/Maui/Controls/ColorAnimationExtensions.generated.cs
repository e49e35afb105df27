using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Core.Extensions;

#pragma warning disable IDE0130 // match the XAML namespace (https://github.com/dotnet/maui/wiki/CommunityToolkit.Maui-XAML-Guidelines)
namespace Microsoft.Maui.Controls;

[GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "14.2.0.0")]
[ExcludeFromCodeCoverage]
static class ColorAnimationExtensions_Label
{
	/// <summary>
	/// Animates the TextColor property of an <see cref="T:Microsoft.Maui.Controls.Label" /> object from its current value to a new hue.
	/// </summary>
	/// <param name="element">The target <see cref="T:Microsoft.Maui.Controls.Label" />.</param>
	/// <param name="color">The target <see cref="T:Microsoft.Maui.Graphics.Color" />.</param>
	/// <param name="rate">The time, in milliseconds, between the frames of the animation. Defaults to 16 milliseconds.</param>
	/// <param name="length">The total time the animation should run. Defaults to 250 milliseconds.</param>
	/// <param name="easing">The easing to use for the animation. Defaults to <see langword="null" />, which means <see cref="T:Microsoft.Maui.Easing.Linear" />.</param>
	/// <param name="token">A <see cref="T:System.Threading.CancellationToken" /> that cancels the animation.</param>
	/// <returns>A <see cref="T:System.Threading.Tasks.Task" /> representing asynchronous operation. Returns <see langword="true" /> if the animation is fully completed, or <see langword="false" /> if the animation is cancelled or a new animation is started.</returns>
	public static async Task<bool> TextColorTo(this Label element, Color color, uint rate = 16, uint length = 250, Easing? easing = default, CancellationToken token = default)
	{
		token.ThrowIfCancellationRequested();

		ArgumentNullException.ThrowIfNull(element, nameof(element));
		ArgumentNullException.ThrowIfNull(color, nameof(color));

		if (element is not ITextStyle)
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));

		element.TextColor ??= Colors.Transparent;

		TaskCompletionSource<bool> animationCompletionSource = new();

		try
		{
			Animation animation = new();

			animation.Add(0, 1, RedTextTransform(element, color.Red));
			animation.Add(0, 1, GreenTextTransform(element, color.Green));
			animation.Add(0, 1, BlueTextTransform(element, color.Blue));
			animation.Add(0, 1, AlphaTextTransform(element, color.Alpha));

			animation.Commit(element, "TextColorTo", rate, length, easing, finished: (_, isCancelled) => animationCompletionSource.SetResult(!isCancelled));

			return await animationCompletionSource.Task.WaitAsync(token);
		}
		catch (TaskCanceledException)
		{
			return false;
		}
	}

	static Animation RedTextTransform(Label element, float targetRed) =>
		new(value => element.TextColor = element.TextColor.WithRed(value), element.TextColor.Red, targetRed);

	static Animation GreenTextTransform(Label element, float targetGreen) =>
		new(value => element.TextColor = element.TextColor.WithGreen(value), element.TextColor.Green, targetGreen);

	static Animation BlueTextTransform(Label element, float targetBlue) =>
		new(value => element.TextColor = element.TextColor.WithBlue(value), element.TextColor.Blue, targetBlue);

	static Animation AlphaTextTransform(Label element, float targetAlpha) =>
		new(value => element.TextColor = element.TextColor.WithAlpha((float)value), element.TextColor.Alpha, targetAlpha);
}

[GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "14.2.0.0")]
[ExcludeFromCodeCoverage]
static class ColorAnimationExtensions_InputView
{
	/// <summary>
	/// Animates the TextColor property of an <see cref="T:Microsoft.Maui.Controls.InputView" /> object from its current value to a new hue.
	/// </summary>
	/// <param name="element">The target <see cref="T:Microsoft.Maui.Controls.InputView" />.</param>
	/// <param name="color">The target <see cref="T:Microsoft.Maui.Graphics.Color" />.</param>
	/// <param name="rate">The time, in milliseconds, between the frames of the animation. Defaults to 16 milliseconds.</param>
	/// <param name="length">The total time the animation should run. Defaults to 250 milliseconds.</param>
	/// <param name="easing">The easing to use for the animation. Defaults to <see langword="null" />, which means <see cref="T:Microsoft.Maui.Easing.Linear" />.</param>
	/// <param name="token">A <see cref="T:System.Threading.CancellationToken" /> that cancels the animation.</param>
	/// <returns>A <see cref="T:System.Threading.Tasks.Task" /> representing asynchronous operation. Returns <see langword="true" /> if the animation is fully completed, or <see langword="false" /> if the animation is cancelled or a new animation is started.</returns>
	public static async Task<bool> TextColorTo(this InputView element, Color color, uint rate = 16, uint length = 250, Easing? easing = default, CancellationToken token = default)
	{
		token.ThrowIfCancellationRequested();

		ArgumentNullException.ThrowIfNull(element, nameof(element));
		ArgumentNullException.ThrowIfNull(color, nameof(color));

		if (element is not ITextStyle)
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));

		element.TextColor ??= Colors.Transparent;

		TaskCompletionSource<bool> animationCompletionSource = new();

		try
		{
			Animation animation = new();

			animation.Add(0, 1, RedTextTransform(element, color.Red));
			animation.Add(0, 1, GreenTextTransform(element, color.Green));
			animation.Add(0, 1, BlueTextTransform(element, color.Blue));
			animation.Add(0, 1, AlphaTextTransform(element, color.Alpha));

			animation.Commit(element, "TextColorTo", rate, length, easing, finished: (_, isCancelled) => animationCompletionSource.SetResult(!isCancelled));

			return await animationCompletionSource.Task.WaitAsync(token);
		}
		catch (TaskCanceledException)
		{
			return false;
		}
	}

	static Animation RedTextTransform(InputView element, float targetRed) =>
		new(value => element.TextColor = element.TextColor.WithRed(value), element.TextColor.Red, targetRed);

	static Animation GreenTextTransform(InputView element, float targetGreen) =>
		new(value => element.TextColor = element.TextColor.WithGreen(value), element.TextColor.Green, targetGreen);

	static Animation BlueTextTransform(InputView element, float targetBlue) =>
		new(value => element.TextColor = element.TextColor.WithBlue(value), element.TextColor.Blue, targetBlue);

	static Animation AlphaTextTransform(InputView element, float targetAlpha) =>
		new(value => element.TextColor = element.TextColor.WithAlpha((float)value), element.TextColor.Alpha, targetAlpha);
}
