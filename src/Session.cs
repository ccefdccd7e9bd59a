/*
 * Describes one recording for the upload side. The constructor uses a fresh Uuid id as both id and
 * public_id and sets app_id to not_yet. UIController.Record fills in the rest.
 */
namespace RecordIt {
	public class Session {
		public string id { get; set; }

		public string public_id { get; set; }

		public int total_frames { get; set; }

		public int fps { get; set; }

		public int width { get; set; }

		public int height { get; set; }

		public bool is_from_retina { get; set; }

		public string app_version { get; set; }

		public string app_id { get; set; }

		public bool is_diff { get; set; }

		public string content_type { get; set; }

		public Session() {
			public_id = new Uuid().id;
			id = public_id;
			app_id = "not_yet";
		}
	}
}
