/*
 * Extends UIToolkitParser with two custom commands, "epicstick" for an EpicGhostJoystick and
 * "epicbutton" for an EpicGhostButton. Any other command yields null. Each created element joins
 * the first current group when groups are set.
 */
using UnityEngine;
using System.Collections.Generic;

public class EpicUIParser : UIToolkitParser {

	static Dictionary<string,int> ci;
	
	public EpicUIParser(){}

	protected override object ParseCustomElement( string command, string elementName, Vector2 position, string[] arguments ) {
		object el = null;
		
		switch (command) {
		case "epicstick":
			// arguments[3] is the sprite name, and arguments[4] is parsed as a coordinate giving
			// the maximum stick travel.
			el = CreateEpicJoystick( elementName, position, arguments[3], ParseCoordinate( arguments[4], true ) );
			break;
		case "epicbutton":
			el = CreateEpicButton( elementName, position, arguments[3] );
			break;
		}
		
		return el;
	}
	
	protected object CreateEpicJoystick( string name, Vector2 position, string stickSprite, float joystickMovement ) {
		
		// The empty hit area has zero width, so touchFrame falls back to the whole screen.
		EpicGhostJoystick stick = EpicGhostJoystick.create( stickSprite, new Rect( 0, 0, 0, 0 ) );
		stick.maxJoystickMovement = joystickMovement;
		stick.name = name;
		stick.SetCenter(position);
		if (currentGroups != null) {
			stick.group = currentGroups[0];
		}
		
		return stick;
	}

	protected object CreateEpicButton( string name, Vector2 position, string buttonSprite ) {
		
		// The button's hit area is the right half of the screen, on the atlas chosen by
		// currentAtlas.
		EpicGhostButton hitButton = EpicGhostButton.create( UIToolkit.instances[currentAtlas], buttonSprite, new Rect( Screen.width / 2, 0, Screen.width / 2, Screen.height ) );
		hitButton.name = name;
		if (currentGroups != null) {
			hitButton.group = currentGroups[0];
		}
		
		return hitButton;
	}
}
