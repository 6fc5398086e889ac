using System;
using System.Collections;
using System.Windows.Forms;
using SeldaDor.Utility;

namespace Belrovik.Config {

	/// <summary>
	/// A key with its modifiers, as stored in the settings file (kept apart, so each is written by
	/// its name). Keys.None marks a command saved with no key at all.
	/// </summary>
	public struct ShortcutKey : IComparable {
		public Keys KeyCode;
		public Keys Modifiers;

		public ShortcutKey(Keys keyData, Keys modifiers) {
			this.KeyCode = keyData & Keys.KeyCode;
			this.Modifiers = (keyData | modifiers) & Keys.Modifiers;
		}

		Keys KeyData {
			get { return this.KeyCode | this.Modifiers; }
		}

		public static ShortcutKey None {
			get { return new ShortcutKey(Keys.None, Keys.None); }
		}

		public bool IsNone {
			get { return this.KeyData == Keys.None; }
		}

		/// <summary>
		/// The menu shortcut with the same keys, or Shortcut.None when menus have no such one.
		/// </summary>
		public Shortcut Shortcut {
			get {
				if(Enum.IsDefined(typeof(Shortcut), (int)this.KeyData)) {
					return (Shortcut)(int)this.KeyData;
				}
				return Shortcut.None;
			}
		}

		public override bool Equals(object obj) {
			return obj is ShortcutKey && this == (ShortcutKey)obj;
		}

		public override int GetHashCode() {
			return (int)this.KeyData;
		}

		public static bool operator ==(ShortcutKey l, ShortcutKey r) {
			return l.KeyData == r.KeyData;
		}

		public static bool operator !=(ShortcutKey l, ShortcutKey r) {
			return !(l == r);
		}

		public int CompareTo(object obj) {
			return ((int)this.KeyData).CompareTo((int)((ShortcutKey)obj).KeyData);
		}

		/// <summary>
		/// For example "Ctrl+Shift+F3".
		/// </summary>
		public override string ToString() {
			if(this.IsNone) {
				return "なし";
			}
			string text = "";
			if((this.KeyData & Keys.Control) != 0) text += "Ctrl+";
			if((this.KeyData & Keys.Shift) != 0) text += "Shift+";
			if((this.KeyData & Keys.Alt) != 0) text += "Alt+";
			return text + (this.KeyData & Keys.KeyCode).ToString();
		}
	}

	public partial class MenuShortcutConfig {

		/// <summary>
		/// Adds every menu command below menu, with its current shortcut. A command is named by
		/// the dotted path of normalized titles, as SetMenuShortcut and ShortcutItem.Invoke read
		/// it; groups and separators are not commands.
		/// </summary>
		static void EnumMenuShortcut(Menu menu, string baseName, ArrayList itemList) {
			foreach(MenuItem menuItem in menu.MenuItems) {
				string cmd = baseName + AppUtility.NormalizeCommandName(menuItem.Text);
				if(menuItem.MenuItems.Count != 0) {
					EnumMenuShortcut(menuItem, cmd + ".", itemList);
				} else if(menuItem.Text != "-") {
					ShortcutItem item;
					item.Command = cmd;
					item.Key = new ShortcutKey((Keys)menuItem.Shortcut, Keys.None);
					itemList.Add(item);
				}
			}
		}
	}
}
