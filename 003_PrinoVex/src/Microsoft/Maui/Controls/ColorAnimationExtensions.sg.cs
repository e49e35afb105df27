using CommunityToolkit.Maui.Core.Extensions;

using System;

using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;

using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Maui.Controls;

/// <summary>Contains extension methods for animating color transitions for .NET MAUI <see href="https://learn.microsoft.com/dotnet/api/microsoft.maui.controls.view">View</see> instances.</summary>
[System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "14.2.0.0")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ColorAnimationExtensions_Editor
{
	/// <summary>Animates a color transition on a <see cref="Editor"/> element.</summary>
	/// <param name="element">The <see cref="Editor"/> element to animate.</param>
	/// <param name="color">The <see cref="Color"/> value to animate towards.</param>
	/// <param name="rate">The time between animation frames, in milliseconds.</param>
	/// <param name="length">The duration of the animation, in milliseconds. The default is 250 ms.</param>
	/// <param name="easing">An easing function to apply to the animation. The default is <see langword="null"/>.</param>
	/// <param name="cancellationToken">A <see cref="CancellationToken"/> that can cancel the operation. The default is <see cref="CancellationToken.None"/>.</param>
	/// <returns>A <see cref="Task"/> that represents the asynchronous animation operation. Its result is <see langword="true"/> once the animation has finished.</returns>
	/// <exception cref="ArgumentNullException">Thrown when <paramref name="element"/> or <paramref name="color"/> is <see langword="null"/>.</exception>
	/// <exception cref="OperationCanceledException">Thrown when the <paramref name="cancellationToken"/> has been cancelled.</exception>
	public static Task<bool> TextColorTo(this Editor element, Color color, uint rate = 16, uint length = 250, Easing? easing = default, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		var animationCompletionSource = new TaskCompletionSource<bool>();

		if (element is not ITextStyle)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}
		else if (element.TextColor is null)
		{
			element.TextColor = Colors.Transparent;
			animationCompletionSource = new TaskCompletionSource<bool>();
		}

		static Animation GetAlphaTransformAnimation(Editor element, float toColor)
		{
			return new Animation(
				callback: value => element.TextColor = element.TextColor.WithAlpha((float)value),
				start: element.TextColor.Alpha,
				end: toColor
			);
		}

		static Animation GetRedTransformAnimation(Editor element, float toColor)
		{
			return new Animation(
				callback: value => element.TextColor = element.TextColor.WithRed(value),
				start: element.TextColor.Red,
				end: toColor
			);
		}

		static Animation GetGreenTransformAnimation(Editor element, float toColor)
		{
			return new Animation(
				callback: value => element.TextColor = element.TextColor.WithGreen(value),
				start: element.TextColor.Green,
				end: toColor
			);
		}

		static Animation GetBlueTransformAnimation(Editor element, float toColor)
		{
			return new Animation(
				callback: value => element.TextColor = element.TextColor.WithBlue(value),
				start: element.TextColor.Blue,
				end: toColor
			);
		}
		var animation = new Animation();
		animation.Add(0, 1, GetRedTransformAnimation(element, color.Red));
		animation.Add(0, 1, GetGreenTransformAnimation(element, color.Green));
		animation.Add(0, 1, GetBlueTransformAnimation(element, color.Blue));
		animation.Add(0, 1, GetAlphaTransformAnimation(element, color.Alpha));
		animation.Commit(element, "TextColorTo", rate, length, easing, (v, c) => animationCompletionSource.SetResult(true), null);

		return animationCompletionSource.Task.WaitAsync(cancellationToken);
	}
}

/// <summary>Contains extension methods for animating color transitions for .NET MAUI <see href="https://learn.microsoft.com/dotnet/api/microsoft.maui.controls.view">View</see> instances.</summary>
[System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "14.2.0.0")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ColorAnimationExtensions_Entry
{
	/// <summary>Animates a color transition on a <see cref="Entry"/> element.</summary>
	/// <param name="element">The <see cref="Entry"/> element to animate.</param>
	/// <param name="color">The <see cref="Color"/> value to animate towards.</param>
	/// <param name="rate">The time between animation frames, in milliseconds.</param>
	/// <param name="length">The duration of the animation, in milliseconds. The default is 250 ms.</param>
	/// <param name="easing">An easing function to apply to the animation. The default is <see langword="null"/>.</param>
	/// <param name="cancellationToken">A <see cref="CancellationToken"/> that can cancel the operation. The default is <see cref="CancellationToken.None"/>.</param>
	/// <returns>A <see cref="Task"/> that represents the asynchronous animation operation. Its result is <see langword="true"/> once the animation has finished.</returns>
	/// <exception cref="ArgumentNullException">Thrown when <paramref name="element"/> or <paramref name="color"/> is <see langword="null"/>.</exception>
	/// <exception cref="OperationCanceledException">Thrown when the <paramref name="cancellationToken"/> has been cancelled.</exception>
	public static Task<bool> TextColorTo(this Entry element, Color color, uint rate = 16, uint length = 250, Easing? easing = default, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		var animationCompletionSource = new TaskCompletionSource<bool>();

		if (element is not ITextStyle)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}
		else if (element.TextColor is null)
		{
			element.TextColor = Colors.Transparent;
			animationCompletionSource = new TaskCompletionSource<bool>();
		}

		static Animation GetAlphaTransformAnimation(Entry element, float toColor)
		{
			return new Animation(
				callback: value => element.TextColor = element.TextColor.WithAlpha((float)value),
				start: element.TextColor.Alpha,
				end: toColor
			);
		}

		static Animation GetRedTransformAnimation(Entry element, float toColor)
		{
			return new Animation(
				callback: value => element.TextColor = element.TextColor.WithRed(value),
				start: element.TextColor.Red,
				end: toColor
			);
		}

		static Animation GetGreenTransformAnimation(Entry element, float toColor)
		{
			return new Animation(
				callback: value => element.TextColor = element.TextColor.WithGreen(value),
				start: element.TextColor.Green,
				end: toColor
			);
		}

		static Animation GetBlueTransformAnimation(Entry element, float toColor)
		{
			return new Animation(
				callback: value => element.TextColor = element.TextColor.WithBlue(value),
				start: element.TextColor.Blue,
				end: toColor
			);
		}
		var animation = new Animation();
		animation.Add(0, 1, GetRedTransformAnimation(element, color.Red));
		animation.Add(0, 1, GetGreenTransformAnimation(element, color.Green));
		animation.Add(0, 1, GetBlueTransformAnimation(element, color.Blue));
		animation.Add(0, 1, GetAlphaTransformAnimation(element, color.Alpha));
		animation.Commit(element, "TextColorTo", rate, length, easing, (v, c) => animationCompletionSource.SetResult(true), null);

		return animationCompletionSource.Task.WaitAsync(cancellationToken);
	}
}
