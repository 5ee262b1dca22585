using System;
using System.Collections.Generic;
using UnityEngine;

// Layout lines: "<command> <element name> <x,y> <arguments...>", whitespace separated; '#' starts a comment line.
// A coordinate is "N" (N times the UI scale, in pixels from the left or top edge) or "N%" (of the screen width or height).
//   atlas <toolkit> <font>                     later elements go to UIToolkit.instances[toolkit]; the font (<font>.png) makes its texts
//   group [<group>[,<group>...]]               later elements join these groups (none without a name)
//   sprite <name> <x,y> <file> [depth]
//   button <name> <x,y> <file> <highlighted file> [depth]
//   statebutton <name> <x,y> <file>,<file>... <highlighted file>,<highlighted file>... [depth]
//   progressbar <name> <x,y> <bar file> [depth]
//   text <name> <x,y> <scale> <left|center|right> [text...]
// Any other command goes to ParseCustomElement with all the line's words as arguments.
public class UIToolkitParser : UIParser {
	protected string currentAtlas;
	protected string[] currentGroups;

	Dictionary<string, UIText> texts = new Dictionary<string, UIText> ();
	Dictionary<string, string> layoutPositions = new Dictionary<string, string> ();

	public override void Parse (string layout) {
		foreach (string rawLine in layout.Split ('\n')) {
			string line = rawLine.Trim ();
			if (line.Length == 0 || line[0] == '#') {
				continue;
			}
			string[] arguments = line.Split ((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (arguments[0] == "atlas") {
				currentAtlas = arguments[1];
				texts[currentAtlas] = new UIText (UIToolkit.instances[currentAtlas], arguments[2], arguments[2] + ".png");
			} else if (arguments[0] == "group") {
				currentGroups = arguments.Length > 1 ? arguments[1].Split (',') : null;
			} else {
				Vector2 position = ParsePosition (arguments[2]);
				UIObject element = ParseElement (arguments[0], arguments[1], position, arguments, line);
				if (element != null) {
					element.name = arguments[1];
					AddElement (arguments[1], element, position, currentAtlas, currentGroups);
					layoutPositions[arguments[1]] = arguments[2];
				}
			}
		}
	}

	UIObject ParseElement (string command, string name, Vector2 position, string[] arguments, string line) {
		UIToolkit toolkit = UIToolkit.instances[currentAtlas];
		int x = (int)position.x;
		int y = (int)-position.y;
		switch (command) {
		case "sprite":
			return toolkit.addSprite (arguments[3], x, y, Depth (arguments, 4));
		case "button":
			return UIButton.create (toolkit, arguments[3], arguments[4], x, y, Depth (arguments, 5));
		case "statebutton":
			return UIStateButton.create (toolkit, arguments[3].Split (','), arguments[4].Split (','), x, y, Depth (arguments, 5));
		case "progressbar":
			return UIProgressBar.create (toolkit, arguments[3], x, y, Depth (arguments, 4));
		case "text":
			string[] words = line.Split ((char[])null, 6, StringSplitOptions.RemoveEmptyEntries);
			UITextAlignMode align = (UITextAlignMode)Enum.Parse (typeof(UITextAlignMode), arguments[4], true);
			return texts[currentAtlas].addTextInstance (words.Length > 5 ? words[5] : string.Empty, x, y, float.Parse (arguments[3]) * UI.instance.customScale, 1, Color.white, align, UITextVerticalAlignMode.Top);
		}
		return (UIObject)ParseCustomElement (command, name, position, arguments);
	}

	static int Depth (string[] arguments, int index) {
		return arguments.Length > index ? int.Parse (arguments[index]) : 1;
	}

	protected virtual object ParseCustomElement (string command, string elementName, Vector2 position, string[] arguments) {
		return null;
	}

	protected float ParseCoordinate (string coordinate, bool horizontal) {
		if (coordinate.EndsWith ("%")) {
			return float.Parse (coordinate.TrimEnd ('%')) / 100f * (horizontal ? Screen.width : Screen.height);
		}
		return float.Parse (coordinate) * UI.instance.scale;
	}

	Vector2 ParsePosition (string position) {
		string[] xy = position.Split (',');
		return new Vector2 (ParseCoordinate (xy[0], true), -ParseCoordinate (xy[1], false));
	}

	public UIText GetUIText (string atlas) {
		return texts[atlas];
	}

	public override void RefreshUI () {
		foreach (KeyValuePair<string, string> layoutPosition in layoutPositions) {
			positions[layoutPosition.Key] = ParsePosition (layoutPosition.Value);
			Place (elements[layoutPosition.Key], positions[layoutPosition.Key]);
		}
	}
}
