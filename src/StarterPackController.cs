/*
 * Shows a time-limited starter pack offer built from the synced pack data and sells it through an
 * in-app purchase. display enables the component and fills the panel at the end of the frame.
 * While the component is enabled, Update refreshes a countdown at most once a second from the
 * install timestamp and pack duration, and hides the panel when time runs out. hide closes the
 * panel and disables the component, which stops the countdown.
 */
using GarnodorTools;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StarterPackController : MonoBehaviour
{
	public GameObject container;

	public RawImage carImage;

	public Text coinLabel;

	public Text ticketLabel;

	public Text oldPriceLabel;

	public Text priceLabel;

	public Text timeLeftLabel;

	public static bool isTimerActive;

	/// <summary>
	/// Starts at -5 so the first updateTimer call passes the one-second throttle; being static, the
	/// throttle is shared by all instances.
	/// </summary>
	public static float lastTimerUpdate = -5f;

	private static StarterPackController _instance;

	public static StarterPackController instance
	{
		get
		{
			if (StarterPackController._instance == null)
			{
				StarterPackController._instance = (UnityEngine.Object.FindObjectOfType(typeof(StarterPackController)) as StarterPackController);
			}
			return StarterPackController._instance;
		}
	}

	private void Awake()
	{
		StarterPackController._instance = this;
	}

	private void updateValues()
	{
		if (ApplicationController.instance.syncedData.starterPack == null)
		{
			return;
		}
		this.carImage.texture = MultiPlayerRenderCamera.instance.getCarTexture(ApplicationController.instance.syncedData.starterPack.carModel);
		this.coinLabel.text = string.Format(ScriptLocalization.bonus_coin, ApplicationController.instance.syncedData.starterPack.coins.ToString("N0"));
		this.ticketLabel.text = string.Format(ScriptLocalization.bonus_ticket, ApplicationController.instance.syncedData.starterPack.tickets);
		// A store price, when the lookup returns one, wins over the price from the synced pack
		// data.
		if (DataController.instance.getPriceOf("rfm.starter_pack") != null)
		{
			this.priceLabel.text = DataController.instance.getPriceOf("rfm.starter_pack");
		}
		else
		{
			this.priceLabel.text = ApplicationController.instance.syncedData.starterPack.price;
		}
		this.updateTimer();
	}

	public IEnumerator displayDelayed()
	{
		yield return new WaitForEndOfFrame();
		this.updateValues();
		this.container.SetActive(true);
		yield break;
	}

	public static void display()
	{
		StarterPackController.instance.StartCoroutine(StarterPackController.instance.displayDelayed());
		StarterPackController.instance.enabled = true;
	}

	public void buttonCloseClicked()
	{
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		this.hide();
	}

	private void Update()
	{
		this.updateTimer();
	}

	private void updateTimer()
	{
		if (StarterPackController.lastTimerUpdate >= Time.time - 1f)
		{
			return;
		}
		if (ApplicationController.instance.syncedData.starterPack == null)
		{
			return;
		}
		StarterPackController.lastTimerUpdate = Time.time;
		int num = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
		int installTimeStamp = DataController.instance.installTimeStamp;
		// Remaining seconds = install time + pack duration - current Unix time; e.g. 1000 + 86400
		// - 50000 = 37400, shown as 10:23:20. Hours come from TotalHours, so they can exceed 24.
		TimeSpan timeSpan = TimeSpan.FromSeconds((double)(installTimeStamp + ApplicationController.instance.syncedData.starterPack.duration - num));
		this.timeLeftLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", Mathf.FloorToInt((float)timeSpan.TotalHours), timeSpan.Minutes, timeSpan.Seconds);
		// Under one second left, the panel hides and the menu shows the starter pack icon instead.
		if (timeSpan.TotalSeconds < 1.0)
		{
			this.hide();
			MenuController.instance.displayStarterPackIcon();
		}
	}

	public static bool isOpen
	{
		get
		{
			return StarterPackController.instance.container.activeSelf;
		}
	}

	public void hide()
	{
		this.container.SetActive(false);
		StarterPackController.instance.enabled = false;
	}

	public void buttonBuyClicked()
	{
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		LoadingController.display(false);
		// On success the pack's coins, tickets and car are granted and the car is selected; on
		// failure the message is shown in a popup. The loading overlay is hidden either way.
		IAB.purchaseProduct("rfm.starter_pack", "consume", delegate(bool success, string message)
		{
			LoadingController.hide();
			if (success)
			{
				DataController.instance.addCoins(ApplicationController.instance.syncedData.starterPack.coins, CoinTransactionType.STARTERPACK);
				DataController.instance.tickets += ApplicationController.instance.syncedData.starterPack.tickets;
				DataController.instance.setCarPurchased(ApplicationController.instance.syncedData.starterPack.carModel, true);
				DataController.instance.lastSelectedCarModel = ApplicationController.instance.syncedData.starterPack.carModel;
				DataController.instance.installTimeStamp = 1;
				this.hide();
			}
			else
			{
				PopupController.display(ScriptLocalization.error, message);
				PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.GRAY);
			}
		});
		// The analytics event is logged at click time, before the purchase result arrives.
		Analytics.LogEvent("Paid Store", "Clicked", "rfm.starter_pack");
	}
}
