/*
 * Checks that game data survives its storage formats: UserSettings written to XML and parsed back,
 * and Element trees written to the binary format and rebuilt by TagFactory with their IDs,
 * attributes and parent links. Further tests cover a child with no binary code, the mapping
 * between binaryTag values and element tags, an unknown XML wrapper around the root, and a
 * root-only parse that must release its file. None of them needs the running game.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using WPPXNA.Elements;
using WPPXNA.Parser;
using Xunit;

namespace WPPXNA.Tests
{
    public class ElementTests
    {
        [Fact]
        public void UserSettingsRoundTripThroughXml()
        {
            UserSettings us = new UserSettings();
            us.PersistedDisplaySize = WPP.DisplaySize.m1280x720;
            us.IsFullScreen = true;
            us.MusicVolume = 0.25f;
            us.SoundVolume = 0.5f;
            // 2042 fits in the short the port is read back as.
            us.NetGamePort = 2042;
            us.IPAToUse = IPAddress.Parse("10.0.0.7");
            us._ipaToIgnore.Add(IPAddress.Parse("192.168.1.1"));
            MemoryStream stream = new MemoryStream();
            // WriteSettingsToStream reports success with true.
            Assert.True(us.WriteSettingsToStream(stream));

            // Rewound so the parser starts at the first byte just written.
            stream.Position = 0;
            UserSettings back = new TagFactory().Parse(stream) as UserSettings;

            Assert.NotNull(back);
            Assert.Equal(WPP.DisplaySize.m1280x720, back.PersistedDisplaySize);
            Assert.True(back.IsFullScreen);
            Assert.Equal(0.25f, back.MusicVolume);
            Assert.Equal(0.5f, back.SoundVolume);
            Assert.Equal((short)2042, back.NetGamePort);
            Assert.Equal(IPAddress.Parse("10.0.0.7"), back.IPAToUse);
            Assert.Equal(new[] { IPAddress.Parse("192.168.1.1") }, back._ipaToIgnore);
        }

        [Fact]
        public void UserSettingsChangedByTheUserAreMarkedForSaving()
        {
            UserSettings us = new UserSettings();
            // Each setter is checked alone: the flag is cleared before every change, so a true can
            // only come from that change.
            us._bDirty = false;
            us.IsMusicOn = false;
            Assert.True(us._bDirty);
            us._bDirty = false;
            us.IsSoundOn = false;
            Assert.True(us._bDirty);
            us._bDirty = false;
            us.IPAToUse = IPAddress.Parse("10.0.0.7");
            Assert.True(us._bDirty);
            us._bDirty = false;
            us.NetGamePort = 2042;
            Assert.True(us._bDirty);
        }

        /// <summary>
        /// Attributes are set as strings, the way XML supplies them; distance is later read into
        /// nmDistance, for example "1135" as 1135.
        /// </summary>
        private static Route MakeRoute(string from, string to, string distance)
        {
            Route r = new Route();
            r.SetAttribute("from", from);
            r.SetAttribute("to", to);
            r.SetAttribute("distance", distance);
            return r;
        }

        [Fact]
        public void ElementTreeRoundTripThroughBinary()
        {
            LocationList root = new LocationList();
            root.name = "Pacific";
            root.side = sides.Japan;
            root.Nationality = nationality.IJN;
            RouteList routes = new RouteList();
            routes.AddChild(MakeRoute("Truk", "Rabaul", "695"));
            routes.AddChild(MakeRoute("Pearl", "Midway", "1135"));
            root.AddChild(routes);
            root.AddChild(new BattleList());
            // Pre-order numbering gives root 1, routes 2, its two routes 3 and 4, and the
            // BattleList 5.
            root.AssignIDsToElmentTree();
            // IDs start at one, in pre-order
            Assert.Equal(new uint[] { 1, 2, 3, 4, 5 }, new[] { root.ID, routes.ID, routes.children[0].ID, routes.children[1].ID, root.children[1].ID });

            MemoryStream stream = new MemoryStream();
            root.WriteToBinaryStream(stream);
            stream.Position = 0;
            Element back = new TagFactory().ParseBinaryStream(stream);

            AssertSameTree(root, back);
            // The reader stopped exactly at the stream's end, so it read back every byte written
            // and no more.
            Assert.Equal(stream.Length, stream.Position);
            // children[0] is the RouteList, and its second child is the Pearl to Midway route.
            Route r = (Route)back.children[0].children[1];
            Assert.Equal("Pearl", r.From());
            Assert.Equal("Midway", r.To());
            Assert.Equal(1135u, r.nmDistance);
        }

        /// <summary>
        /// Compares the trees node by node and checks that every rebuilt child points back to its
        /// rebuilt parent.
        /// </summary>
        private static void AssertSameTree(Element expected, Element actual)
        {
            Assert.Equal(expected.GetType(), actual.GetType());
            Assert.Equal(expected.tag, actual.tag);
            Assert.Equal(expected.ID, actual.ID);
            Assert.Equal(expected.name, actual.name);
            Assert.Equal(expected.side, actual.side);
            Assert.Equal(expected.Nationality, actual.Nationality);
            Assert.Equal(expected.children.Count, actual.children.Count);
            for (int i = 0; i < expected.children.Count; i++)
            {
                Assert.Same(actual, actual.children[i].Parent);
                AssertSameTree(expected.children[i], actual.children[i]);
            }
        }

        [Fact]
        public void ChildWithoutBinaryCodeIsLeftOutAndStreamStaysInStep()
        {
            RouteList routes = new RouteList();
            // A plain "shipgroup" element has no binary tag, as the next test shows, so the writer
            // leaves it out.
            routes.AddChild(new Element("shipgroup"));
            routes.AddChild(MakeRoute("A", "B", "5"));

            MemoryStream stream = new MemoryStream();
            routes.WriteToBinaryStream(stream);
            stream.Position = 0;
            Element back = new TagFactory().ParseBinaryStream(stream);

            // Only the route comes back, with its fields intact, so leaving out the first child
            // did not shift the stream.
            Assert.Single(back.children);
            Assert.Equal("B", ((Route)back.children[0]).To());
        }

        [Fact]
        public void EveryBinaryTagBuildsAnElementWhoseTagMapsBack()
        {
            // An unknown tag name maps to none, and none builds no element.
            Assert.Equal(binaryTag.none, Element.LookupTag("shipgroup"));
            Assert.Null(new TagFactory().MakeElement(binaryTag.none.ToString()));
            foreach (binaryTag t in Enum.GetValues(typeof(binaryTag)))
            {
                if (t == binaryTag.none)
                {
                    continue;
                }
                // MakeElement takes the enum member's name, and the built element's tag must look
                // up to that same member.
                Element e = new TagFactory().MakeElement(t.ToString());
                Assert.NotNull(e);
                Assert.Equal(t, Element.LookupTag(e.tag));
            }
        }

        [Fact]
        public void UnknownWrapperAroundTheRootKeepsTheTree()
        {
            // <save> is not a known element; the locationlist inside it must come back as the
            // root.
            string xml = "<save><locationlist><location name='Truk'/></locationlist></save>";
            LocationList back = new TagFactory().Parse(new MemoryStream(Encoding.UTF8.GetBytes(xml))) as LocationList;
            Assert.NotNull(back);
            Assert.NotNull(back.GetLocationByName("Truk"));
        }

        [Fact]
        public void RootOnlyParseLetsTheFileGo()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<UserSettings/>");
            TagFactory tf = new TagFactory();
            // PartialParseRootOnly must release the file before it returns; opening it with
            // FileShare.None below throws an IOException while any other handle on it is still
            // open.
            Assert.IsType<UserSettings>(tf.PartialParseRootOnly(path));
            // the file opens for this reader alone, as a scenario file is opened
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            File.Delete(path);
        }
    }
}
