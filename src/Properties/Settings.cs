using System.Configuration;

namespace RecordIt.Properties {
	/// <summary>
	/// The user's settings, saved per user by Save().
	/// </summary>
	internal sealed partial class Settings : ApplicationSettingsBase {
		private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default {
			get { return defaultInstance; }
		}

		/// <summary>
		/// Mono saves a setting that still holds its default as an empty value, which reads back
		/// wrong, so every setting is set to its own value first.
		/// </summary>
		public override void Save() {
			foreach (SettingsProperty property in Properties) {
				this[property.Name] = this[property.Name];
			}
			base.Save();
		}

		/// <summary>
		/// The history, "date%link" entries joined by '|', oldest first.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string recordings {
			get { return ((string)(this["recordings"])); }
			set { this["recordings"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool startTooltip {
			get { return ((bool)(this["startTooltip"])); }
			set { this["startTooltip"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("4")]
		public int fps {
			get { return ((int)(this["fps"])); }
			set { this["fps"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool gestures {
			get { return ((bool)(this["gestures"])); }
			set { this["gestures"] = value; }
		}

		/// <summary>
		/// The highlight colour as "R, G, B".
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("255, 255, 255")]
		public string gesturesColor {
			get { return ((string)(this["gesturesColor"])); }
			set { this["gesturesColor"] = value; }
		}
	}
}
