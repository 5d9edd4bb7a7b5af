using System.Collections.Generic;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The shop: one container per pack on sale (Shop.GetShopPacks), shown by category. Opened with
	/// { ShopCategoryEnum defaultCategory, ShopPack fromPack }; a given pack has its purchase
	/// confirmation opened at once.
	/// </summary>
	public class ShopView : BaseView
	{
		[SerializeField]
		private GameObject shopButtonPrefab;
		[SerializeField]
		private Transform shopListContent;

		public List<ShopContainer> shopContainers = new List<ShopContainer>();
		public ShopCategoryEnum selectedShopCategory = ShopCategoryEnum.None;

		public override void UpdateView(object data)
		{
			base.UpdateView(data);
			object[] parameters = data as object[];
			if (parameters == null)
			{
				return;
			}
			ShopCategoryEnum category = parameters.Length > 0 && parameters[0] is ShopCategoryEnum ? (ShopCategoryEnum)parameters[0] : ShopCategoryEnum.None;
			ShopPack fromPack = parameters.Length > 1 ? parameters[1] as ShopPack : null;

			BuildContainers();
			Filter(category, false);

			if (fromPack != null)
			{
				ShopContainer container = shopContainers.Find(c => c.shopPack.identificationtName == fromPack.identificationtName);
				if (container != null)
				{
					if (container.shopButton == null)
					{
						container.InitializeShopButton();
					}
					container.shopButton.ConfirmPurchaseUI();
				}
			}
		}

		/// <summary>
		/// Shows the packs of the category (all packs for None); an empty category shows none.
		/// </summary>
		public void Filter(ShopCategoryEnum category, bool isEmpty)
		{
			selectedShopCategory = category;
			for (int i = 0, count = shopContainers.Count; i < count; i++)
			{
				ShopContainer container = shopContainers[i];
				bool show = !isEmpty && (category == ShopCategoryEnum.None || container.shopPack.shopCategory == category);
				if (show && container.shopButton == null)
				{
					container.InitializeShopButton();
				}
				if (container.shopButton != null)
				{
					container.shopButton.gameObject.SetActive(show);
				}
			}
		}

		/// <summary>
		/// Rebuilds the containers from the packs on sale now (a purchase can change them) and shows
		/// the selected category again.
		/// </summary>
		public void Refresh()
		{
			BuildContainers();
			Filter(selectedShopCategory, false);
		}

		public override void OnBackButtonPressedCallBack()
		{
			Shop.Instance.CloseShopUi();
		}

		private void BuildContainers()
		{
			for (int i = 0, count = shopContainers.Count; i < count; i++)
			{
				if (shopContainers[i].shopButton != null)
				{
					Destroy(shopContainers[i].shopButton.gameObject);
				}
			}
			shopContainers.Clear();

			List<ShopPack> shopPacks = Shop.Instance.GetShopPacks();
			for (int i = 0, count = shopPacks.Count; i < count; i++)
			{
				ShopContainer container = new ShopContainer();
				container.shopPack = shopPacks[i];
				container.shopView = this;
				container.shopButtonPrefab = shopButtonPrefab;
				container.shopListContent = shopListContent;
				shopContainers.Add(container);
			}
		}
	}
}
