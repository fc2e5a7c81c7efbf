using System;
using System.IO;
using pellatia.mswc;
using Xunit;

public class MswcTests
{
	[Fact]
	public void AdRotatorReadsEachScheduleFileAfresh()
	{
		WebHost.File("ads/one.txt", "REDIRECT /go.asp\nWIDTH 440\nHEIGHT 60\nBORDER 1\n*\nbanner1.gif\nhttp://one.example/\nFirst ad\n1\n");
		WebHost.File("ads/two.txt", "REDIRECT /go.asp\nWIDTH 0\nHEIGHT 0\nBORDER 0\n*\nbanner2.gif\n-\nSecond ad\n1\n");
		WebHost.Open("/default.aspx");
		var rotator = new AdRotator();
		rotator.Clickable = true;
		string first = rotator.GetAdvertisement("/ads/one.txt");
		Assert.Equal("<A HREF=\"/go.asp?url=http://one.example/&image=banner1.gif\" ><IMG SRC=\"banner1.gif\" ALT=\"First ad\" WIDTH=440 HEIGHT=60 BORDER= 1 ></A>", first);
		for (int i = 0; i < 10; i++)
			Assert.Equal("<IMG SRC=\"banner2.gif\" ALT=\"Second ad\" BORDER=1 >", rotator.GetAdvertisement("/ads/two.txt"));
	}

	[Fact]
	public void ContentRotatorWritesWeightedBlocks()
	{
		WebHost.File("content.txt", "ignored preface\n%% #10// comment\n<b>Ten</b>\n%% #2//x\n<i>Two</i>\n%%\nOne\n");
		var output = WebHost.Open("/default.aspx");
		new ContentRotator().GetAllContent("/content.txt");
		Assert.Equal("<HR><b>Ten</b>\n<HR><i>Two</i>\n<HR>One\n<HR>", WebHost.Flush(output));
		int ten = 0;
		for (int i = 0; i < 200; i++)
		{
			output = WebHost.Open("/default.aspx");
			new ContentRotator().ChooseContent("/content.txt");
			string block = WebHost.Flush(output);
			Assert.Contains(block, new[] { "<b>Ten</b>\n", "<i>Two</i>\n", "One\n" });
			if (block.StartsWith("<b>")) ten++;
		}
		Assert.InRange(ten, 120, 200);
	}

	[Fact]
	public void CountersKeepNamedValuesInTheSiteFile()
	{
		WebHost.Open("/default.aspx");
		new Counters();
		Counters.Set("Visits", 5);
		Assert.Equal("6", Counters.Increment("visits"));
		Assert.Equal(1, Convert.ToInt32(Counters.Increment("other")));
		Assert.Equal(6, Counters.Get("VISITS"));
		Counters.Remove("other");
		Assert.Equal(0, Counters.Get("other"));
		Assert.Equal("visits:6", File.ReadAllText(Path.Combine(WebHost.Root, "Counters.txt")).Trim());
	}

	[Fact]
	public void NextLinkNavigatesTheLinkList()
	{
		WebHost.File("links.txt", "a.asp\tPage A\tfirst page\nb.asp\tPage B\nc.asp Page C\n");
		WebHost.Open("/b.asp");
		var links = new NextLink();
		Assert.Equal(3, links.GetListCount("/links.txt"));
		Assert.Equal("Page A", links.getNthDescription("/links.txt", 1));
		Assert.Equal("c.asp", links.getNthURL("/links.txt", 3));
		Assert.Equal("Page C", links.getNthDescription("/links.txt", 3));
		Assert.Equal(2, links.getListIndex("/links.txt"));
		Assert.Equal("c.asp", links.getNextURL("/links.txt"));
		Assert.Equal("Page A", links.getPreviousDescription("/links.txt"));
	}

	[Fact]
	public void PageCounterCountsHitsPerPage()
	{
		WebHost.Open("/counted.asp");
		var counter = new PageCounter();
		counter.PageHit();
		counter.PageHit();
		Assert.Equal(2, counter.Hits());
		WebHost.Open("/elsewhere.asp");
		var other = new PageCounter();
		Assert.Equal(0, other.Hits());
		Assert.Equal(2, other.Hits("/counted.asp"));
		other.Reset("/counted.asp");
		Assert.Equal(0, counter.Hits());
		Assert.Contains(" 0", File.ReadAllText(Path.Combine(WebHost.Root, "pagecounter.txt")));
	}
}
