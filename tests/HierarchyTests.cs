/*
 * Tests BackEnd's hierarchy and data lookups against the schema and sample rows that StandIn.Start
 * loads. The lookups covered are element names, the Hierarchy node graph, parent resolution, tree
 * paths, item and details XML, new-child menus, button elements, paired cards, SQL templates and
 * stylesheet transforms. Every test reads one shared database. Some tests write to it, so their
 * assertions rely on the order of their own calls.
 */
using System;
using System.Xml;
using Tellera.Common;
using Tellera.Common.Hierarchy;
using Xunit;

namespace Tellera.Tests
{
	public class HierarchyTests
	{
		/// <summary>
		/// Ids that the assertions expect the loaded sample rows to hold: a net, two sites and two
		/// cards that OtherCard pairs with each other.
		/// </summary>
		const string Net = "10000000-0000-0000-0000-000000000001";
		const string North = "20000000-0000-0000-0000-000000000001";
		const string South = "20000000-0000-0000-0000-000000000002";
		const string Encoder = "30000000-0000-0000-0000-000000000001";
		const string Decoder = "30000000-0000-0000-0000-000000000002";

		public HierarchyTests()
		{
			// xUnit builds a new instance for each test, but StandIn.Start returns at once after
			// its first run, so the data is loaded only once.
			StandIn.Start();
		}

		[Fact]
		public void ElementNamesFallBackToTheirDefaults()
		{
			Assert.Equal("Site", BackEnd.GetElementName("site"));
			// A type with no configured name falls back to the key itself, unchanged.
			Assert.Equal("dish", BackEnd.GetElementName("dish"));
			Assert.Equal("New site", BackEnd.GetElementButtonName("site"));
			Assert.Equal("Card", BackEnd.GetElementButtonName("card"));
			// The third argument is the name returned for a type that has no configured button
			// name.
			Assert.Equal("Dish", BackEnd.GetElementButtonName("dish", "Dish"));
		}

		[Fact]
		public void HierarchyNodeJoinsNodesChildrenAndMembers()
		{
			Hierarchy hierarchy = BackEnd.HierarchyNode;
			Node net = hierarchy.Nodes["NET"];

			// The three nodes are NET, site and card.
			Assert.Equal(3, hierarchy.Nodes.Count);
			// Children and Members point at the same Node instances held in Nodes, so the graph is
			// linked by reference.
			Assert.Same(hierarchy.Nodes["site"], net.Children["site"].Node);
			Assert.True(net.Children["site"].Create);
			Assert.Same(hierarchy.Nodes["card"], net.Members["card"].Node);
			Assert.Equal("card", hierarchy.Nodes["card"].Table);
			Assert.IsType<Folder>(hierarchy.GetElement("cards"));
			// The node is stored under "NET", yet GetElement finds it with "net", so GetElement
			// does not match on case.
			Assert.Same(net, hierarchy.GetElement("net"));
			Assert.Null(hierarchy.GetElement("dish"));
		}

		[Fact]
		public void ParentsComeFromTheHierarchyAndTheDatabase()
		{
			Assert.Equal("site", BackEnd.GetParentType("card"));
			// The "cards" folder reports the same parent type as the card it holds, and the root
			// reports none.
			Assert.Equal("site", BackEnd.GetParentType("cards"));
			Assert.Null(BackEnd.GetParentType("net"));

			// The id is passed upper-cased and still matches, and the site id comes back in the
			// form North is written.
			Assert.Equal(new string[] { "site", North }, BackEnd.GetParent("card", Encoder.ToUpper()));
			Assert.Equal(new string[] { "net", Net }, BackEnd.GetParent("site", North));
			// The root gives an empty type together with its own id.
			Assert.Equal(new string[] { "", Net }, BackEnd.GetParent("net", Net));
			string unknown = Guid.NewGuid().ToString();
			// A site id that is not in the database still yields the parent type, with the given
			// id echoed back.
			Assert.Equal(new string[] { "net", unknown }, BackEnd.GetParent("site", unknown));
		}

		[Fact]
		public void TreePathRunsFromRootToItem()
		{
			// There is one path element per level, from the net through the site to the card.
			XmlNodeList path = BackEnd.GetTreePath("card", Encoder).DocumentElement.ChildNodes;

			Assert.Equal(3, path.Count);
			Assert.Equal("Tellera Net", path[0].Attributes["name"].Value);
			Assert.Equal("site", path[1].Attributes["type"].Value);
			Assert.Equal("Encoder A", path[2].Attributes["name"].Value);

			// A site that is not found yields a single error element instead of throwing.
			XmlNode error = BackEnd.GetTreePath("site", Guid.Empty.ToString()).DocumentElement;
			Assert.Equal("<path><pathElement type=\"net\" name=\"Error occurred - Reload\" /></path>", error.OuterXml);
		}

		[Fact]
		public void GetItemReadsTheItemAndACardsClassTable()
		{
			XmlNode site = BackEnd.GetItem("site", North).SelectSingleNode("root/site");
			Assert.Equal("North", site.Attributes["name"].Value);
			Assert.Equal("site", site.Attributes["type"].Value);

			XmlNode card = BackEnd.GetItem("card", Encoder).SelectSingleNode("root/card");
			Assert.Equal("Encoder A", card.Attributes["name"].Value);
			// The bitrate and format values come from the card's class table, on top of its own
			// row.
			Assert.Equal("8000", card.Attributes["bitrate"].Value);
			Assert.Equal("MPEG-2", card.Attributes["format"].Value);

			// A fresh id keeps this insert from clashing with existing card rows.
			string bare = Guid.NewGuid().ToString();
			BackEnd.Execute("insert into [card] values ('" + bare + "', 'Bare Card', '" + South + "', 'decoder', null)");
			card = BackEnd.GetItem("card", bare).SelectSingleNode("root/card");
			Assert.Equal("Bare Card", card.Attributes["name"].Value);
			// The card's class and null last column leave only the base card attributes, so no
			// outputs attribute appears.
			Assert.Equal("decoder", card.Attributes["classname"].Value);
			// The final true makes the comparison ignore case.
			Assert.Equal(South, card.Attributes["site_id"].Value, true);
			Assert.Null(card.Attributes["outputs"]);
			Assert.NotNull(BackEnd.GetDetails("", "view", "card", bare).SelectSingleNode("root/card/children"));
		}

		[Fact]
		public void GetDetailsAddsChildrenUnlessNewLeafOrTemplate()
		{
			XmlDocument details = BackEnd.GetDetails(null, "view", "site", North);
			Assert.Equal("site.aspx", details.SelectSingleNode("root/@edit-page").Value);
			Assert.Equal("view", details.SelectSingleNode("root/@action").Value);
			Assert.Equal(2, details.SelectNodes("root/site/children/card").Count);
			// Viewing North lists its two cards as children and yields eight anchors.
			Assert.Equal(8, details.SelectNodes("root/anchors/a").Count);

			// A "new" action gives an element with a default name and no children.
			XmlDocument fresh = BackEnd.GetDetails("", "new", "site", Net);
			Assert.Equal("New Site", fresh.SelectSingleNode("root/site/@name").Value);
			Assert.Null(fresh.SelectSingleNode("//children"));
			// A new card needs no parent id and still gets anchors.
			XmlDocument card = BackEnd.GetDetails("", "new", "card", "");
			Assert.Equal("new", card.SelectSingleNode("root/@action").Value);
			Assert.Equal("<card name=\"New Card\" />", card.SelectSingleNode("root/card").OuterXml);
			Assert.NotEmpty(card.SelectNodes("root/anchors/a"));

			// The "tree" section renames the root and leaves out children for the leaf card,
			// although the default section includes them.
			Assert.NotNull(BackEnd.GetDetails("tree", "view", "site", North).SelectSingleNode("tree/site/children"));
			Assert.Null(BackEnd.GetDetails("tree", "view", "card", Encoder).SelectSingleNode("//children"));
			Assert.NotNull(BackEnd.GetDetails("", "view", "card", Encoder).SelectSingleNode("root/card/children"));

			// The template id gives a template site and no children.
			XmlDocument template = BackEnd.GetDetails("", "view", "site", Template.Id);
			Assert.Equal("Template site", template.SelectSingleNode("root/site/@name").Value);
			Assert.Null(template.SelectSingleNode("//children"));
		}

		[Fact]
		public void NewChildListNamesTheCreatableChildren()
		{
			XmlNode item = BackEnd.GetNewChildList("net").SelectSingleNode("menu/item");
			Assert.Equal("site", item.Attributes["type"].Value);
			Assert.Equal("New site", item.Attributes["name"].Value);
			Assert.Equal("Card", BackEnd.GetNewChildList("site").SelectSingleNode("menu/item/@name").Value);
			// Card has no creatable children, so its menu is empty.
			Assert.Empty(BackEnd.GetNewChildList("card").SelectNodes("menu/item"));
		}

		[Fact]
		public void StartButtonElementUsesTheEntityClass()
		{
			XmlDocumentBuilder xml = new XmlDocumentBuilder("buttons");
			BackEnd.StartButtonElement(xml, "encoder", "Encoder");
			// Closing encoder here makes decoder its sibling; decoder is left open and still shows
			// in OuterXml.
			xml.EndElement();
			BackEnd.StartButtonElement(xml, "decoder", "Decoder");

			// Encoder has configured names, while decoder falls back to the label passed in.
			Assert.Equal("<buttons><encoder name=\"Encoder card\" tab-name=\"Encoders\" />"
				+ "<decoder name=\"Decoder\" tab-name=\"Decoder\" /></buttons>", xml.DocumentElement.OuterXml);
		}

		[Fact]
		public void OtherCardGivesThePairsOtherCard()
		{
			Assert.Equal(new Guid(Decoder), BackEnd.OtherCard(new Guid(Encoder)));
			// An unknown card has no pair and gives Guid.Empty.
			Assert.Equal(Guid.Empty, BackEnd.OtherCard(Guid.NewGuid()));
		}

		[Fact]
		public void CallSqlTemplateWritesTheRowOrReportsTheError()
		{
			// The apostrophe in the user name tests quoting; the check query below doubles it to
			// match.
			string navigate = "<navigate user=\"o'neil\" type=\"site\" id=\"" + North + "\"/>";

			Assert.True(BackEnd.CallSqlTemplate("Navigate", navigate));
			Assert.Equal("site", BackEnd.Execute("select type from [navigation] where [user]='o''neil'"));
			// The same row a second time breaks the table's unique constraint, so the call returns
			// false and keeps the server message.
			Assert.False(BackEnd.CallSqlTemplate("Navigate", navigate));
			Assert.Contains("UNIQUE", BackEnd.LastCallSqlError);
		}

		[Fact]
		public void XmlSqlDocumentTransformsWithAStylesheet()
		{
			// FOR XML RAW gives one navigate element per row, which the stylesheet turns into an
			// insert statement.
			XmlSqlDocument doc = new XmlSqlDocument(BackEnd.NewSqlCommand(
				"select 'op' as [user], 'card' as type, id from [card] where id='" + Encoder + "' for xml raw('navigate')"));

			Assert.Equal("<sql>insert into [navigation] ([user], type, id) values ('op', 'card', '" + Encoder.ToUpper() + "');</sql>",
				doc.Transform(BackEnd.MapResource("xslt\\SqlNavigate.xsl")));
		}
	}
}
