using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The store panels: StorePanel and MoreCoinsPanel with its coin and grub packs, like items and
/// the Nook like buttons.
/// </summary>
public static class Store
{
	public static void Build(Dictionary<string, Transform> panels)
	{
		panels["StorePanel"].gameObject.AddComponent<StorePanel>();

		Transform moreCoins = panels["MoreCoinsPanel"];
		MoreCoinsPanel panel = moreCoins.gameObject.AddComponent<MoreCoinsPanel>();
		List<string> names = new List<string>();
		foreach (MoreCoinsItem.PurchaseType type in System.Enum.GetValues(typeof(MoreCoinsItem.PurchaseType)))
			names.Add(type.ToString());
		panel.ScrollList = MenuPanels.List("MoreCoinsList", moreCoins, names.ToArray());
		panel.ItemGameObjects = new GameObject[names.Count];
		for (int i = 0; i < names.Count; i++)
		{
			GameObject itemObject = panel.ScrollList.sceneItems[i];
			MoreCoinsItem item = itemObject.AddComponent<MoreCoinsItem>();
			item.Type = (MoreCoinsItem.PurchaseType)i;
			item.currencyType = names[i].StartsWith("Grub") ? MoreCoinsItem.CurrencyType.Grubs : MoreCoinsItem.CurrencyType.Coins;
			panel.ItemGameObjects[i] = Blank.Button("Button", itemObject.transform).gameObject;
		}
		panel.CoinsScrollToItem = panel.ScrollList.sceneItems[(int)MoreCoinsItem.PurchaseType.CoinPack0].GetComponent<UIListItemContainer>();
		Blank.Fill(panel);

		GameObject freeCoinsTitle = Blank.Object("FreeCoinsTitle", moreCoins);
		freeCoinsTitle.AddComponent<UIListItemContainer>();
		foreach (NookFacebookBtn.LinkType link in new[] { NookFacebookBtn.LinkType.FreeCoinsTitle, NookFacebookBtn.LinkType.SurvivalRun, NookFacebookBtn.LinkType.F84Games })
		{
			GameObject go = link == NookFacebookBtn.LinkType.FreeCoinsTitle ? freeCoinsTitle : Blank.Object("NookLike" + link, moreCoins);
			if (go.GetComponent<UIListItemContainer>() == null)
				go.AddComponent<UIListItemContainer>();
			NookFacebookBtn nook = go.AddComponent<NookFacebookBtn>();
			nook.linkType = link;
			nook.storeList = panel.ScrollList;
			nook.CoinText = panel.CoinText;
			nook.FreeCoinsTitleObject = freeCoinsTitle;
			nook.facebookBtn = Blank.Button("Button", go.transform);
		}
	}
}
