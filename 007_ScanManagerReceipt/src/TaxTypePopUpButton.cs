/*
 * Pop-up button for a receipt's tax type, encoded as an int: 0 for a blank title, 1 and 2 for the
 * deductible and not-deductible titles, and other values for the ids that TaxCategoryUtility gives
 * schedule/category pairs. LoadMenu builds the fixed items and, outside the AU and NZ locales, one
 * submenu per schedule. A chosen category is shown as "schedule-category" through a hidden item
 * inserted at the top, and SelectedNumber maps that title back to an id. Every menu choice posts
 * taxTypePopupButtonDidChange.
 */
using System;
using AppKit;
using Foundation;
using TfxUtility;

namespace ScanManagerReceipt{
	[Register ("TaxTypePopUpButton")]
	public class TaxTypePopUpButton:NSPopUpButton
	{
		public event EventHandler GotFocus;
		public event EventHandler LostFocus;
		public TaxTypePopUpButton (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public TaxTypePopUpButton (NSCoder coder) : base (coder)
		{
		}
		/// <summary>
		/// Category source built from CategoryInformation.txt in the bundle resources; it supplies
		/// the schedules, the categories and their ids.
		/// </summary>
		TaxCategoryUtility taxCatUtil = new TaxCategoryUtility(NSBundle.MainBundle.ResourcePath + "/CategoryInformation.txt");
		/// <summary>
		/// Tag that marks the hidden title-holding items SelectMenu inserts, so
		/// SetTaxDetailMenuVisible leaves them alone.
		/// </summary>
		int kTagDummy = 1000;

		[Action("onChangeMenu:")]
		public void OnChangeMenu(NSObject sender)
		{
			// Category items sit in a submenu and so have a ParentItem; they go through
			// SelectMenu, while a top-level item just gets the only checkmark.
			var menuItem = (NSMenuItem)sender;
			if (menuItem.ParentItem != null) 
			{
				SelectMenu (menuItem.ParentItem.Title, menuItem.Title);
			} 
			else 
			{
				DeselectAll ();
				menuItem.State = NSCellStateValue.On;
			}
			NSNotificationCenter.DefaultCenter.PostNotificationName("taxTypePopupButtonDidChange",this);
		}
		public int SelectedNumber()
		{
			if (this.Title == "") {
				return 0;
			} else if (this.Title == LocalizeManager.Instance.GetLocalizedString ("RECEIPT_DEDUCATABLE", "")) {
				return 1;
			} else if (this.Title == LocalizeManager.Instance.GetLocalizedString ("RECEIPT_NOT_DEDUCATABLE", "")) {
				return 2;
			} else {
				// Only the first two dash-separated parts are used, so the title "A-B-C" looks up
				// schedule "A" and category "B"; a title with no dash returns 0.
				var str = this.Title.Split('-');
				if (str.Length >= 2) {
					var schedule = str [0];
					var category = str [1];

					return taxCatUtil.GetID (schedule, category);
				}
			}

			return 0;
		}
		public void SelectNumber(int id)
		{
			if (id == 0) {
				SelectItem (0);
				this.Title = "";
				return;
			} else if (id == 1) {
				SelectItem (1);
				this.Title = LocalizeManager.Instance.GetLocalizedString ("RECEIPT_DEDUCATABLE", "");
				return;
			} else if (id == 2) {
				SelectItem (2);
				this.Title = LocalizeManager.Instance.GetLocalizedString ("RECEIPT_NOT_DEDUCATABLE", "");
				return;
			}


			// Any other id is resolved to its schedule and category and shown through SelectMenu.
			var sch = taxCatUtil.GetScheduleFromID (id);
			var cat = taxCatUtil.GetCategoryFromID (id);
			SelectMenu (sch, cat);
		}

		public void SelectMenu(string schedule, string category)
		{
			// Each call inserts another hidden item at index 0 whose title is the combined string,
			// so the button can show text that matches no visible item. Only the matching category
			// under the matching schedule is then checked.
			var dummyMenuTitle = schedule + "-" + category;
			var dummyMenu = new NSMenuItem (dummyMenuTitle);
			dummyMenu.Tag = kTagDummy;
			Menu.InsertItem (dummyMenu, 0); 
			dummyMenu.Hidden = true;
			this.Title = dummyMenuTitle;
			DeselectAll ();

			var topMenus = Menu.ItemArray ();
			foreach (var top in topMenus) 
			{
				if (top.Title == schedule && top.Submenu != null) 
				{
					var subMenus = top.Submenu.ItemArray ();
					foreach (var item in subMenus) 
					{
						if (item.Title == category) 
						{
							item.State = NSCellStateValue.On;
						}
					}
				}
			}
		}

		public void SetTaxDetailMenuVisible(bool visible)
		{
			// A current id of 100 or more is reset to 0 before the schedule menus are hidden.
			if (!visible && SelectedNumber () >= 100) {
				SelectNumber (0);
			}
			var topMenus = Menu.ItemArray ();
			foreach (var top in topMenus) 
			{
				// Only schedule items are toggled; dummy items, the blank item and the two fixed
				// deductible items keep their state.
				if (top.Tag != kTagDummy && top.Title != "" &&
				    top.Title != LocalizeManager.Instance.GetLocalizedString ("RECEIPT_NOT_DEDUCATABLE", "") &&
					top.Title != LocalizeManager.Instance.GetLocalizedString ("RECEIPT_DEDUCATABLE", "")) 
				{
					top.Hidden = !visible;
				}
			}	
		}
		public void LoadMenu()
		{
			// Clearing first also drops any dummy items that SelectMenu inserted.
			Menu.RemoveAllItems ();

			this.Menu.AddItem (MakeMenuItem (""));
			this.Menu.AddItem (MakeMenuItem (LocalizeManager.Instance.GetLocalizedString("RECEIPT_NOT_DEDUCATABLE","")));
			this.Menu.AddItem (MakeMenuItem (LocalizeManager.Instance.GetLocalizedString("RECEIPT_DEDUCATABLE","")));
			this.Menu.AddItem (NSMenuItem.SeparatorItem);
			var countryCode = NSLocale.CurrentLocale.CountryCode;
			// In the AU or NZ locale the menu ends after the fixed items and the separator.
			if (countryCode=="AU"||countryCode=="NZ") {
				return;
			}
			var rootMenus = taxCatUtil.GetAllSchadule ();
			foreach (var root in rootMenus) 
			{
				// 最上層のメニューを登録
				var menu = new NSMenuItem (root);
				this.Menu.AddItem (menu);

				var subMenus = taxCatUtil.GetCategoriesForSchedule (root);
				foreach (var sub in subMenus) 
				{
					//サブメニューを登録
					if (menu.Submenu == null) {
						menu.Submenu = new NSMenu ();
						menu.Submenu.AutoEnablesItems = false;
						menu.Submenu.ShowsStateColumn = true;
					}
					menu.Submenu.AddItem (MakeMenuItem (sub));
				}

			}
		}
		void DeselectAll()
		{
			var topMenus = Menu.ItemArray ();
			foreach(var top in topMenus)
			{
				top.State = NSCellStateValue.Off;
				if (top.Submenu != null) {
					var subMenus = top.Submenu.ItemArray ();
					foreach (var item in subMenus) {
						item.State = NSCellStateValue.Off;
					}
				}
			}
		}
		NSMenuItem MakeMenuItem(string menuString)
		{
			return new NSMenuItem (menuString) {
				Target = this,
				Action = new ObjCRuntime.Selector ("onChangeMenu:")
			};
		}
		public override bool BecomeFirstResponder ()
		{
			GotFocus?.Invoke (this, EventArgs.Empty);
			return base.BecomeFirstResponder ();
		}

		public override bool ResignFirstResponder ()
		{
			LostFocus?.Invoke (this, EventArgs.Empty);
			return base.ResignFirstResponder ();
		}
	}
}
