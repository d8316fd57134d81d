// Stand-in for Prime31's Android billing (IABAndroid, IABAndroidManager). It answers unpaid:
// init reports billing supported, and every purchase fails. Only a test's own call may set
// AnswersPaid. Answers arrive on the manager object's next frame, as the native callbacks do.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class IABAndroid
{
	/// <summary>False: every purchase fails. Only a test sets it.</summary>
	public static bool AnswersPaid { get; set; }

	public static void init(string publicKey)
	{
		IABAndroidManager.Queue(() => IABAndroidManager.RaiseBillingSupported(true));
	}

	public static void purchaseProduct(string productId)
	{
		Console.WriteLine("[Billing] purchase " + productId + (AnswersPaid ? ": paid" : ": not paid"));
		if (AnswersPaid)
			IABAndroidManager.Queue(() => IABAndroidManager.RaisePurchase(true, productId));
		else
			IABAndroidManager.Queue(() => IABAndroidManager.RaisePurchase(false, productId));
	}

	public static void stopBillingService()
	{
	}
}

public class IABAndroidManager : MonoBehaviour
{
	static readonly List<Action> pending = new List<Action>();

	public static event Action<bool> billingSupportedEvent;
	public static event Action<string, string> purchaseSucceededEvent;
	public static event Action<string, string> purchaseCancelledEvent;
	public static event Action<string, string> purchaseFailedEvent;
	public static event Action<string, string> purchaseRefundedEvent;
	public static event Action<Hashtable> purchaseSignatureVerifiedEvent;
	public static event Action transactionsRestoredEvent;
	public static event Action<string> transactionRestoreFailedEvent;

	internal static void Queue(Action answer)
	{
		pending.Add(answer);
	}

	internal static void RaiseBillingSupported(bool supported)
	{
		if (billingSupportedEvent != null)
			billingSupportedEvent(supported);
	}

	internal static void RaisePurchase(bool paid, string itemId)
	{
		Action<string, string> handler = paid ? purchaseSucceededEvent : purchaseFailedEvent;
		if (handler != null)
			handler(itemId, string.Empty);
	}

	void Update()
	{
		Action[] answers = pending.ToArray();
		pending.Clear();
		foreach (Action answer in answers)
			answer();
	}
}
