/*
 * On start, finds the child particle system and requests a notification feed. If the feed's third
 * line parses as an integer greater than the ID stored in PlayerPrefs, the orb's swirl plays.
 * Confirming then shows the notification and stores the ID as read.
 */
using System.Collections;
using UnityEngine;

public class NotificationOrb : EpicTargetableEntity {
	private bool notificationsAvailable;
	private int lastReadNotification;
	private int notificationID;
	private ParticleSystem orbSwirl;
	
	private IEnumerator CheckUpdates() {
		WWW www = new WWW("http://www.game-news.example/apps/notifications.php?platform=" + Application.platform + "&lowEnd=" + EpicSettings.lowEndDevice);
		yield return www;

		string[] lines = www.text.Split(new char[] {'\n'});

		lastReadNotification = PlayerPrefs.GetInt("lastReadNotification", 0);
		// Fewer than three lines or a non-numeric third line leave notificationsAvailable false.
		if (lines.Length > 2 && int.TryParse(lines[2], out notificationID) && notificationID > lastReadNotification) {
			notificationsAvailable = true;
			orbSwirl.Play();
		}
	}

	protected override void OnStart() {
		base.OnStart();
		
		orbSwirl = transform.FindComponent<ParticleSystem>();
		
		StartCoroutine(CheckUpdates());
	}

	protected override void Confirmed() {
		// Notifications are shown when a new one arrived or any was read before; Mathf.Max keeps
		// the stored ID from decreasing.
		if (notificationsAvailable || lastReadNotification > 0) {
			StartCoroutine((UIBase.instance as GameUI).ShowNotification());
			notificationsAvailable = false;

			lastReadNotification = Mathf.Max(lastReadNotification, notificationID);

			PlayerPrefs.SetInt("lastReadNotification", lastReadNotification);

			orbSwirl.Stop();
		} else {
			GameUI gameUi = (UIBase.instance as GameUI);
			gameUi.ShowFloater("No notifications", GameData.instance.GetPlayer(), "immune");
		}
	}
}
