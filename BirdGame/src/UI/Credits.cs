using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BirdGame.Core;
using ExTween;
using ExTween.Tweens;
using Godot;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;

namespace BirdGame.UI;

[GlobalClass]
public partial class Credits : PopupController
{
	private readonly CachedNode<Button> _closeButton = new("Fitter/Button");
	private readonly CachedNode<RichTextLabel> _creditsTextLabel = new("CreditsText");
	private RichTextLabel CreditsText => _creditsTextLabel.Get(this);

	private readonly SequenceTween _tween = new();
	private bool _isDoubleSpaced = false;

	public override Control GetDefaultFocusNode() => _closeButton.Get(this);

	protected override void OnPopupOpened()
	{
		SetupCredits();
	}

	private async Task SetupCredits()
	{
		CreditsText.Visible = false;
		CreditsText.Clear();

		var creditsTextRaw = GameConstants.ReadTextResourceFileLines("res://Credits.txt");
		AppendLinesToCredits(creditsTextRaw);

		CreditsText.Visible = true;

		// Starts just below the popup's bottom edge so the text scrolls in from offscreen.
		CreditsText.Position = new Vector2(0, Size.Y + 10);

		// Two frames pass before GetContentHeight is read, giving the label time to lay out the
		// text just added.
		await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
		await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);

		// Ends 20 above the top so the last line fully leaves view, e.g. content height 500 gives
		// target Y -520.
		var height = -CreditsText.GetContentHeight() - 20;
		// Duration in seconds is the line count of Credits.txt alone, so 90 lines scroll for 90 s;
		// lines from %append files don't lengthen it.
		_tween
			.Add(CreditsText.TweenableGlobalPosition().TweenTo(new Vector2(0, height), creditsTextRaw.Length, Ease.Linear))
			.Add(new CallbackTween(ClosePopup));
	}

	private void AppendLinesToCredits(string[] creditsTextRaw)
	{
		foreach (var creditsTextLine in creditsTextRaw)
		{
			if (creditsTextLine.StartsWith("%"))
			{
				List<string> tokens = creditsTextLine.Split().ToList();

				var command = ConsumeNextToken(tokens);

				// Only header and title commands return true and end their line; %append and
				// %double_space add no newline.
				var addNewLine = RunCommand(command, tokens);

				// After %localized_header, words following the key print at normal size right
				// after the header, e.g. "%localized_header key by me" adds "by me"; after %title
				// this is empty.
				CreditsText.AddText(ConsumeAndRejoinRemainingTokens(tokens));

				if (addNewLine)
				{
					AddNewLine();
				}
			}
			else
			{
				CreditsText.AddText(creditsTextLine);
				AddNewLine();
			}
		}
	}

	private void AddNewLine()
	{
		CreditsText.Newline();
		if (_isDoubleSpaced)
		{
			CreditsText.Newline();
		}
	}

	private bool RunCommand(string command, List<string> tokens)
	{
		switch (command)
		{
			case "%localized_header":
				var locKey = ConsumeNextToken(tokens);
				CreditsText.PushFontSize(40);
				CreditsText.AddText(CoreState.Translated(locKey));
				CreditsText.Pop();
				return true;

			case "%title":
				CreditsText.PushFontSize(64);
				CreditsText.AddText(ConsumeAndRejoinRemainingTokens(tokens));
				CreditsText.Pop();
				return true;

			case "%append":
				AppendLinesToCredits(GameConstants.ReadTextResourceFileLines(ConsumeNextToken(tokens)));
				return false;

			case "%double_space":
				var value = ConsumeNextToken(tokens);
				// Any value other than "on", or a misspelling, turns double spacing off.
				_isDoubleSpaced = value == "on";
				return false;

			default:
				throw new Exception($"invalid command: {command}");
		}
	}

	private string ConsumeAndRejoinRemainingTokens(List<string> tokens)
	{
		var result = string.Join(" ", tokens);
		tokens.Clear();
		return result;
	}

	/// <summary>
	/// An empty list throws from the indexer, so a command missing its argument fails here.
	/// </summary>
	private static string ConsumeNextToken(List<string> tokens)
	{
		var token = tokens[0];
		tokens.RemoveAt(0);
		return token;
	}


	protected override void OnPopupClosed()
	{
	}

	public override void AfterProcess(double delta)
	{
		_tween.UpdateAndClearIfDone((float)delta);
	}
}
