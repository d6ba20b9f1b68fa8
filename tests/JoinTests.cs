/*
 * Tests Form1's joining through its controls and its PartComparer directly. The join test fills
 * the form's boxes, clicks Go, and pumps messages until Go's enabled state has changed twice. It
 * then checks the destination file's bytes against the parts of download 1 in numeric order.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OvernetJoiner.Tests
{
	public class JoinTests
	{
		[Fact]
		public void GoJoinsOnlyTheChosenDownloadsPartsInNumericOrderOverTheDestination()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			try
			{
				byte[] first = Enumerable.Repeat((byte)1, 9728000).ToArray();
				File.WriteAllBytes(Path.Combine(dir, "1.1.part"), first);
				File.WriteAllBytes(Path.Combine(dir, "1.2.part"), new byte[] { 2, 2 });
				File.WriteAllBytes(Path.Combine(dir, "1.3.part"), new byte[] { 3 });
				// Part 10 sorts before part 2 as text, so a plain string sort would put these
				// bytes in the wrong place.
				File.WriteAllBytes(Path.Combine(dir, "1.10.part"), new byte[] { 10, 10, 10 });
				// This part belongs to download 2, so its byte must not appear in the output.
				File.WriteAllBytes(Path.Combine(dir, "2.1.part"), new byte[] { 99 });
				string dest = Path.Combine(dir, "joined.bin");
				// The destination starts 100 bytes longer than the joined result, so exact
				// equality also proves the file was truncated.
				File.WriteAllBytes(dest, new byte[first.Length + 100]);

				// Go joins on a thread of its own, which here throws if it touches a control itself.
				Control.CheckForIllegalCrossThreadCalls = true;
				using (Form1 form = new Form1())
				{
					form.Show();
					form.Controls.Find("srcBox", true)[0].Text = Path.Combine(dir, "1.1.part");
					form.Controls.Find("destBox", true)[0].Text = dest;
					Button go = (Button)form.Controls.Find("goButton", true)[0];
					int changes = 0;
					go.EnabledChanged += delegate { changes++; };
					go.PerformClick();
					// The join disables Go, then enables it again when it is done.
					for (int i = 0; changes < 2 && i < 1000; i++)
					{
						// Pumping messages lets updates marshalled from the join thread run; the
						// loop gives up after about ten seconds.
						Application.DoEvents();
						Thread.Sleep(10);
					}
				}

				byte[] expected = first.Concat(new byte[] { 2, 2, 3, 10, 10, 10 }).ToArray();
				Assert.Equal(expected, File.ReadAllBytes(dest));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void PartComparerOrdersByPartNumberAndTreatsUnparsableNamesAsEqual()
		{
			Form1.PartComparer comparer = new Form1.PartComparer();

			// The directories sort the other way, so only the part number decides the order.
			Assert.True(comparer.Compare("/z/1.2.part", "/a/1.10.part") < 0);
			Assert.True(comparer.Compare("/a/1.10.part", "/z/1.2.part") > 0);
			Assert.True(comparer.Compare("/a/12.3.part", "/a/12.10.part") < 0);
			// The unparsable "x" makes the comparer return 0.
			Assert.Equal(0, comparer.Compare("/a/1.x.part", "/a/1.2.part"));
		}
	}
}
