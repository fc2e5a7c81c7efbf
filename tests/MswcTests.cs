/*
 * Exercises the pellatia.mswc components through a simulated web host: WebHost.File writes a file
 * under the site root, WebHost.Open starts a request for a page, and WebHost.Flush returns what
 * was written to the response. The rotator tests check exact markup first, then count thousands of
 * random picks inside a band around each weight's share. Counters and PageCounter keep their
 * values in a file at the site root. They are hit from Parallel.For, so the final count and the
 * file contents show whether any update was lost.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using pellatia.mswc;
using Xunit;

public class MswcTests
{
	[Fact]
	public void AdRotatorReadsEachScheduleFileAfresh()
	{
		// one.txt gives a REDIRECT and a link URL, so its ad is wrapped in an anchor to the
		// redirect page; two.txt's link is '-', so only an IMG is written.
		WebHost.File("ads/one.txt", "REDIRECT /go.asp\nWIDTH 440\nHEIGHT 60\nBORDER 1\n*\nbanner1.gif\nhttp://one.example/\nBorder Collie puppies\n1\n");
		WebHost.File("ads/two.txt", "REDIRECT /go.asp\nWIDTH 0\nHEIGHT 0\nBORDER 0\n*\nbanner2.gif\n-\nTop 5* hotels\n1\n");
		WebHost.Open("/default.aspx");
		var rotator = new AdRotator();
		rotator.Clickable = true;
		string first = rotator.GetAdvertisement("/ads/one.txt");
		Assert.Equal("<A HREF=\"/go.asp?url=http://one.example/&image=banner1.gif\" ><IMG SRC=\"banner1.gif\" ALT=\"Border Collie puppies\" WIDTH=440 HEIGHT=60 BORDER= 1 ></A>", first);
		// Ten calls for two.txt after one.txt must each return the same markup, so nothing read
		// from one.txt may carry into later calls.
		for (int i = 0; i < 10; i++)
			Assert.Equal("<IMG SRC=\"banner2.gif\" ALT=\"Top 5* hotels\" BORDER=1 >", rotator.GetAdvertisement("/ads/two.txt"));
	}

	[Fact]
	public void AdRotatorPicksAdsByWeight()
	{
		WebHost.File("ads/weights.txt", "WIDTH 0\nHEIGHT 0\nBORDER 0\n*\nzero.gif\n-\nZero\n0\none.gif\n-\nOne\n1\nalso.gif\n-\nAlso\n1\ntwo.gif\n-\nTwo\n2\n");
		WebHost.Open("/default.aspx");
		var rotator = new AdRotator();
		// The weights are 0, 1, 1 and 2, which total 4, so two.gif expects 2/4 of 4000 picks,
		// about 2000, and one.gif 1/4, about 1000; no call may return an empty string.
		var ads = Enumerable.Range(0, 4000).Select(i => rotator.GetAdvertisement("/ads/weights.txt")).ToList();
		Assert.DoesNotContain("", ads);
		Assert.InRange(ads.Count(ad => ad.Contains("two.gif")), 1700, 2300);
		Assert.InRange(ads.Count(ad => ad.Contains("one.gif")), 800, 1200);
	}

	[Fact]
	public void ContentRotatorWritesWeightedBlocks()
	{
		// Blocks start at %% lines: #n sets a block's weight, // starts a comment, the text before
		// the first %% is dropped, and the unmarked last block keeps whatever default weight
		// applies.
		WebHost.File("content.txt", "ignored preface\n%% #0// comment\n<b>Zero</b>\n%% #2//x\n<i>Two</i>\n%%\nOne\n");
		var output = WebHost.Open("/default.aspx");
		new ContentRotator().GetAllContent("/content.txt");
		// GetAllContent writes every block, the zero-weight one included, each after an <HR>, and
		// closes with a final <HR>.
		Assert.Equal("<HR><b>Zero</b>\n<HR><i>Two</i>\n<HR>One\n<HR>", WebHost.Flush(output));
		int two = 0;
		for (int i = 0; i < 3000; i++)
		{
			output = WebHost.Open("/default.aspx");
			new ContentRotator().ChooseContent("/content.txt");
			string block = WebHost.Flush(output);
			Assert.Contains(block, new[] { "<i>Two</i>\n", "One\n" });
			if (block.StartsWith("<i>")) two++;
		}
		// Only Two (weight 2) and One can be chosen, so Two's share of 3000 is about 2/3, i.e.
		// 2000, which holds if the unmarked block weighs 1.
		Assert.InRange(two, 1700, 2300);
		// A missing file gives its error, and the next call reads the file once it is there.
		var rotator = new ContentRotator();
		// The same rotator instance is used after the failure, so a failed read must not stick.
		Assert.Throws<FileNotFoundException>(() => rotator.ChooseContent("/later.txt"));
		WebHost.File("later.txt", "%%\nLater\n");
		output = WebHost.Open("/default.aspx");
		rotator.ChooseContent("/later.txt");
		Assert.Equal("Later\n", WebHost.Flush(output));
	}

	[Fact]
	public void CountersKeepNamedValuesInTheSiteFile()
	{
		// The file is read once, on first use (here a static call, before any construction), as
		// after a restart; a name may hold ':'.
		WebHost.File("Counters.txt", "download:manual.pdf:4\ndownload:report.pdf:3\nvisits:1\n");
		WebHost.Open("/default.aspx");
		// Names are split at the last ':', so "download:manual.pdf" keeps its inner colon.
		Assert.Equal(4, Counters.Get("download:manual.pdf"));
		Assert.Equal(3, Counters.Get("download:report.pdf"));
		Assert.Equal(1, Counters.Get("visits"));
		Counters.Remove("download:manual.pdf");
		Counters.Remove("download:report.pdf");
		Counters.Set("Visits", 5);
		// Names ignore case: Set("Visits", 5) is raised to 6 by Increment("visits"), which returns
		// the count as a string.
		Assert.Equal("6", Counters.Increment("visits"));
		// A name not yet known starts from 0, so its first Increment gives 1.
		Assert.Equal(1, Convert.ToInt32(Counters.Increment("other")));
		Assert.Equal(6, Counters.Get("VISITS"));
		Counters.Remove("other");
		Assert.Equal(0, Counters.Get("other"));
		Parallel.For(0, 1000, i => Counters.Increment("visits"));
		Assert.Equal(1006, Counters.Get("VISITS"));
		// After the removals only visits remains, and the file holds the final 1006 as the single
		// line "visits:1006".
		Assert.Equal("visits:1006", File.ReadAllText(Path.Combine(WebHost.Root, "Counters.txt")).Trim());
	}

	[Fact]
	public void NextLinkNavigatesTheLinkList()
	{
		// Fields are separated by tabs, but the third line uses a space; a description may be
		// absent or followed by a comment.
		WebHost.File("links.txt", "a.asp\tPage A\tfirst page\nb.asp\tPage B\nc.asp Page C\n");
		WebHost.Open("/b.asp");
		var links = new NextLink();
		Assert.Equal(3, links.GetListCount("/links.txt"));
		Assert.Equal("Page A", links.getNthDescription("/links.txt", 1));
		Assert.Equal("c.asp", links.getNthURL("/links.txt", 3));
		Assert.Equal("Page C", links.getNthDescription("/links.txt", 3));
		// The request is for /b.asp, so b.asp is entry 2, the next URL is c.asp and the previous
		// description is Page A.
		Assert.Equal(2, links.getListIndex("/links.txt"));
		Assert.Equal("c.asp", links.getNextURL("/links.txt"));
		Assert.Equal("Page A", links.getPreviousDescription("/links.txt"));
	}

	[Fact]
	public void PageCounterCountsHitsPerPage()
	{
		// The file is read once, on the first construction, as after a restart; a path may hold spaces.
		string pages = Path.Combine(WebHost.Root, "my pages").ToLower();
		// A load that stops at a line without a space is retried, once the file is mended, by the next instance.
		WebHost.File("pagecounter.txt", pages + "/c.asp 2\nbroken\n" + pages + "/d.asp 1\n");
		WebHost.Open("/counted.asp");
		// This first instance hits the broken line and stops loading; the file is then mended and
		// the next instance must load it.
		new PageCounter();
		WebHost.File("pagecounter.txt", pages + "/c.asp 2\n" + pages + "/d.asp 1\n");
		var counter = new PageCounter();
		counter.PageHit();
		counter.PageHit();
		Assert.Equal(2, counter.Hits());
		WebHost.Open("/elsewhere.asp");
		var other = new PageCounter();
		Assert.Equal(0, other.Hits());
		// Hits accepts a site path, which maps to the same lowercased full path the file holds.
		Assert.Equal(2, other.Hits("/counted.asp"));
		Assert.Equal(2, other.Hits("/my pages/c.asp"));
		Assert.Equal(1, other.Hits("/my pages/d.asp"));
		other.Reset("/counted.asp");
		// Reset through another instance clears the count that counter reads, so both share one
		// table keyed by page.
		Assert.Equal(0, counter.Hits());
		Assert.Contains(" 0", File.ReadAllText(Path.Combine(WebHost.Root, "pagecounter.txt")));
		Parallel.For(0, 1000, i => counter.PageHit());
		Assert.Equal(1000, counter.Hits());
		Assert.Contains(" 1000", File.ReadAllText(Path.Combine(WebHost.Root, "pagecounter.txt")));
	}
}
