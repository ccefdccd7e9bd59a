/*
 * Checks three parts of the upload path: the bytes one frame is sent as, how a FrameList hands out
 * frames and counts finished ones, and the colour difference between two captures. The first test
 * depends on AppData.appMode, static state it shares with the launch-request tests.
 */
using System.Drawing;
using System.Linq;
using System.Text;
using Xunit;

namespace RecordIt.Tests
{
	public class FrameTests
	{
		[Fact]
		public void AFramePacketIsItsHeaderAndImageBetweenControlBytes()
		{
			// Outside launch mode the header carries only these fields; launch mode adds callback,
			// encode and quality.
			AppData.appMode = "";
			Frame frame = new Frame(4, new byte[] { 10, 20, 30 }, "abc");

			// The header's index is one more than the constructor's: 4 gives 5.
			string header = "{\"contentLength\" : 3, \"isDiff\" : \"true\", \"contentType\" : \"image/png\", \"fps\" : \"4\", \"sessionID\" : \"abc\", \"index\" : 5}";
			Assert.Equal(header, frame.header);
			byte[] packet = new byte[] { 0x01 }.Concat(Encoding.ASCII.GetBytes(header))
				.Concat(new byte[] { 0x02, 10, 20, 30, 0x03, 0x1C }).ToArray();
			Assert.Equal(packet, frame.frameBinaryData.ToArray());
		}

		[Fact]
		public void FrameListHandsOutQueuedFramesInOrderAndCountsSentOnesAsDone()
		{
			FrameList list = new FrameList();
			list.sessionId = "abc";
			for (int i = 0; i < 8; i++)
			{
				list.addFrame(new byte[] { (byte)i });
			}

			Frame first = list.getNext();
			Assert.Equal(0, first.index);
			Assert.Equal("abc", first.sessionId);
			// A waiting frame is no longer handed out, so frame 1 comes next.
			first.setStatusTo("waiting");
			Assert.Equal(1, list.getNext().index);

			list.removeFrameAtIndex(0);
			list.removeFrameAtIndex(1);
			list.removeFrameAtIndex(2);
			Assert.Equal(3, list.getNext().index);
			Assert.Null(list.getFrameAt(1));
			// Three of eight frames are removed: 3 * 100 / 8 = 37.5, cut to 37, while the total
			// stays 8.
			Assert.Equal(37, list.getCompletedPercentage());
			Assert.Equal(8, list.getTotalFrames());

			for (int i = 3; i < 8; i++)
			{
				list.getFrameAt(i).setStatusTo("waiting");
			}
			Assert.False(list.stillHaveQueuedFramesLeft());
			Assert.False(list.noFramesLeft());
			for (int i = 3; i < 8; i++)
			{
				list.removeFrameAtIndex(i);
			}
			Assert.True(list.noFramesLeft());
			Assert.Equal(100, list.getCompletedPercentage());
		}

		[Fact]
		public void DifferencesWrapAroundAndAreBlackWhereNothingChanged()
		{
			// Five pixels make a padded row, which the difference must step over.
			using (Bitmap before = new Bitmap(5, 2))
			using (Bitmap after = new Bitmap(5, 2))
			{
				for (int y = 0; y < 2; y++)
				{
					for (int x = 0; x < 5; x++)
					{
						before.SetPixel(x, y, Color.FromArgb(200, 10, 0));
						after.SetPixel(x, y, Color.FromArgb(50, 10, 255));
					}
				}
				after.SetPixel(4, 1, Color.FromArgb(200, 10, 0));

				// Each channel is after minus before, wrapping at 256: red 50 - 200 = -150 gives
				// 106, green 10 - 10 = 0, blue 255 - 0 = 255.
				using (Bitmap difference = ImageTool.GetDifferenceImage(before, after))
				{
					Assert.Equal(Color.FromArgb(106, 0, 255).ToArgb(), difference.GetPixel(0, 0).ToArgb());
					Assert.Equal(Color.FromArgb(106, 0, 255).ToArgb(), difference.GetPixel(0, 1).ToArgb());
					Assert.Equal(Color.Black.ToArgb(), difference.GetPixel(4, 1).ToArgb());
				}
			}
		}
	}
}
