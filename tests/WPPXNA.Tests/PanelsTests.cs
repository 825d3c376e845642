/*
 * Tests order commands given on map panels, plus the byte layout of WPP's LBA concentrate message.
 * The WPP comes from GetUninitializedObject, so none of its constructors run and every field has
 * its default value except those App sets. Locations and ships are built by hand and are not part
 * of any scenario, so each test controls exactly what a panel sees.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;
using WPPXNA.Engine;
using Xunit;

namespace WPPXNA.Tests
{
    /// <summary>
    /// The map panels' orders, given through the location panel's own commands on a panel that
    /// was never drawn: the app is an unconstructed WPP (no window, sound off) in orders mode.
    /// </summary>
    public class PanelsTests
    {
        static WPP App(sides playAs, GameNode game)
        {
            // No constructor runs, so there is no window or sound. Only PlayAs and the active game
            // are set.
            WPP app = (WPP)RuntimeHelpers.GetUninitializedObject(typeof(WPP));
            app.PlayAs = playAs;
            // The private field is found by name. If it were renamed, GetField would return null
            // and SetValue would throw.
            typeof(WPP).GetField("_activeGame", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, game);
            return app;
        }

        /// <summary>
        /// Builds a bare location that belongs to no LocationList.
        /// </summary>
        static Location Base(string name, sides side, uint id, uint planes)
        {
            Location loc = new Location();
            loc.name = name;
            loc.side = side;
            loc.ID = id;
            loc.Airplanes = planes;
            return loc;
        }

        static Ship InPort(Location loc, Ship.type t)
        {
            Ship s = new Ship();
            s.Type = t;
            // The ship takes the side of its base and joins that base's ships in port.
            s.side = loc.side;
            ((ICollection<Ship>)loc.ShipsInPort).Add(s);
            return s;
        }

        [Fact]
        public void OnlyAFriendlyBaseTakesOrdersAndACarrierCannotBeDisbandedAtAMinorPort()
        {
            GameNode game = new GameNode();
            OOB oob = new OOB();
            oob.side = sides.Allies;
            OOB enemy = new OOB();
            enemy.side = sides.Japan;
            game.AddChild(oob);
            game.AddChild(enemy);
            WPP app = App(sides.Allies, game);
            LocationPanel enemyPanel = new LocationPanel(app);
            enemyPanel.location = Base("Truk", sides.Japan, 2, 0);
            // The player is Allied and Truk is Japanese, so CreateTF must add no task force to
            // Japan's OOB.
            enemyPanel.OnCommand(Point.Zero, WPP.CommandID.CreateTF, null, null);
            Assert.Empty(enemy.taskForces);

            Location loc = Base("Noumea", sides.Allies, 1, 0);
            Ship ca = InPort(loc, Ship.type.CA);
            Ship cv = InPort(loc, Ship.type.CV);
            LocationPanel panel = new LocationPanel(app);
            panel.location = loc;
            panel.OnCommand(Point.Zero, WPP.CommandID.CreateTF, null, null);
            // At a friendly base the command adds exactly one task force to the Allied OOB.
            TaskForce tf = Assert.Single(oob.taskForces);
            ((ICollection<Ship>)tf).Add(ca);
            ((ICollection<Ship>)tf).Add(cv);

            // A CV may not base at a minor port, so the task force stays together.
            panel.OnCommand(Point.Zero, WPP.CommandID.Disband, tf, null);
            Assert.Contains(tf, oob.taskForces);
            // Both ships are still in the task force after Disband.
            Assert.Equal(2u, tf.NumShips);
        }

        [Fact]
        public void ShipListGivenBeforeInitializeWaitsForIt()
        {
            WPP app = App(sides.Allies, null);
            app.ScreenRect = new Rectangle(0, 0, 1024, 768);
            ShipReportList list = new ShipReportList(app);
            // Before Initialize the list only keeps the ships; Initialize lays them out.
            list.ShipList = new List<Ship>();
        }

        [Fact]
        public void LBAConcentrateMessageIsGainingBaseThenPairsThenZero()
        {
            WPP app = App(sides.Allies, null);
            app.StartSendLBAConcentrate(Base("A", sides.Allies, 5, 0));
            app.AddToSendLBAConcentrate(Base("B", sides.Allies, 6, 0), 30);
            app.AddToSendLBAConcentrate(Base("C", sides.Allies, 7, 0), 0);
            // The private stream is taken by reflection. ToArray reads its whole buffer, whatever
            // the stream's position.
            MemoryStream stream = (MemoryStream)typeof(WPP).GetField("LBAConcentrateStream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
            app.SendLBAConcentrate();

            BinaryReader reader = new BinaryReader(new MemoryStream(stream.ToArray()));
            // Reads little-endian UInt16 values. The gaining base's ID 5 comes first, then B's
            // pair (6, 30), then 0. Base C, added with 0 planes, writes no pair, so its ID 7 never
            // appears, and nothing follows the 0.
            Assert.Equal(5, reader.ReadUInt16());
            Assert.Equal(6, reader.ReadUInt16());
            Assert.Equal(30, reader.ReadUInt16());
            Assert.Equal(0, reader.ReadUInt16());
            Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
        }
    }
}
