/*
 * Checks ChargeItem against the in-memory game server: loading, charging by Update, spending and
 * setting counts, and credit for time that passed between two instances. Each test calls
 * Host.Start for a fresh server and builds the item through Load, which pumps the manager once so
 * the requests the constructor queues are answered before the test reads anything. Timing rests on
 * real Thread.Sleep calls, each a few hundred milliseconds past whole intervals, so a slow run
 * still lands on the same count.
 */
using System.Threading;
using Aunp;
using Aunp.Data;
using Aunp.Packet;
using AunpEx.Item;
using Xunit;

namespace AunpEx.Tests
{
    public class ChargeItemTests
    {
        private const int CHARGE_ID = 100;
        private static readonly BaseItem Charge = new BaseItem(1, CHARGE_ID);
        private static readonly BaseItem Time = new BaseItem(1, 101);

        private static ChargeItem Load(string authid, int chargeSec, long max)
        {
            ChargeItem item = new ChargeItem(authid, Charge, Time, chargeSec, max);
            Host.Pump();
            return item;
        }

        [Fact]
        public void LoadStartsFullWithoutARecordAndLoadsAnExistingCount()
        {
            Host.Start();
            ChargeItem item = new ChargeItem(Host.ME, Charge, Time, 1, 3);
            // Until the load reply has been pumped, Update reports the init state and the count
            // reads 0.
            Assert.Equal(ChargeItem.UPDATE_STATE_INIT, item.Update());
            Assert.Equal(0, item.getItemCount());
            Host.Pump();
            // With no record on the server, the item starts full at its max of 3 and writes that
            // count to the server.
            Assert.Equal(3, item.getItemCount());
            Assert.Equal(3, Host.ServerCount(CHARGE_ID));

            // Operation 0 sets the server count to 2, so a second item loads 2 instead of starting
            // full.
            ItemsDataPacket packet = new ItemsDataPacket();
            packet.addItem(0, 1, CHARGE_ID, 0, 2);
            Host.Send(packet);
            Assert.Equal(2, Load(Host.ME, 1, 3).getItemCount());
        }

        [Fact]
        public void EmptyOrUnknownAuthIdNeverLoads()
        {
            Host.Start();
            // An empty authId is not null but matches no user, so both get the unknown-user error
            // and neither leaves the init state.
            foreach (ChargeItem item in new[] { Load("", 1, 3), Load("nobody", 1, 3) })
            {
                Assert.Equal(ChargeItem.UPDATE_STATE_INIT, item.Update());
                Assert.Equal(0, item.getItemCount());
            }
        }

        [Fact]
        public void UpdateStopsAtTheCapAndTheServerAgrees()
        {
            Host.Start();
            ChargeItem item = Load(Host.ME, 1, 3);
            Assert.Equal(ChargeItem.UPDATE_STATE_MAXCOUNT, item.Update());
            item.addItemCount(-1);
            Host.Pump();
            // 2.2 s covers two one-second intervals, yet only one unit was missing, so the count
            // stops at 3, not 4.
            Thread.Sleep(2200);
            Assert.Equal(ChargeItem.UPDATE_STATE_SYNC, item.Update());
            Host.Pump();
            Assert.Equal(3, item.getItemCount());
            Assert.Equal(3, Host.ServerCount(CHARGE_ID));
            Assert.Equal(ChargeItem.UPDATE_STATE_MAXCOUNT, item.Update());
        }

        [Fact]
        public void UpdateCarriesTheRemainderIntoTheNextInterval()
        {
            Host.Start();
            ChargeItem item = Load(Host.ME, 2, 3);
            item.Update();
            item.addItemCount(-2);
            // With two-second intervals, 3.2 s completes one interval: one unit returns, giving 2,
            // and 1.2 s is left over.
            Thread.Sleep(3200);
            Assert.Equal(ChargeItem.UPDATE_STATE_SYNC, item.Update());
            Assert.Equal(2, item.getItemCount());
            Assert.Equal(ChargeItem.UPDATE_STATE_NONE, item.Update());
            // The second carried over completes the next interval.
            Thread.Sleep(1100);
            Assert.Equal(ChargeItem.UPDATE_STATE_SYNC, item.Update());
            Assert.Equal(3, item.getItemCount());
        }

        [Fact]
        public void UpdateWithTheManagerStoppedStillCharges()
        {
            Host.Start();
            ChargeItem item = Load(Host.ME, 1, 3);
            item.Update();
            AunpManager.Instance().stop();
            // With the manager stopped, the spend is reported as failed, yet the local count still
            // drops from 3 to 2.
            Assert.False(item.addItemCount(-1));
            Assert.Equal(2, item.getItemCount());
            Thread.Sleep(1100);
            Assert.Equal(ChargeItem.UPDATE_STATE_WITHOUTSYNC, item.Update());
            Assert.Equal(3, item.getItemCount());
        }

        [Fact]
        public void RemainTimeIsZeroAtTheCapAndCountsDownAfterSpending()
        {
            Host.Start();
            ChargeItem item = Load(Host.ME, 2, 3);
            item.Update();
            Assert.Equal(0, item.getRemainTime());
            item.addItemCount(-1);
            // Just after spending, a little under two seconds remain, which may read as 1 or 2.
            Assert.InRange(item.getRemainTime(), 1, 2);
            Thread.Sleep(1100);
            Assert.Equal(1, item.getRemainTime());
        }

        [Fact]
        public void AddItemCountReachesTheServerAndRefusesBelowZeroOrZero()
        {
            Host.Start();
            ChargeItem item = Load(Host.ME, 1, 3);
            Assert.True(item.addItemCount(-2));
            Assert.True(item.addItemCount(1));
            Host.Pump();
            Assert.Equal(2, item.getItemCount());
            Assert.Equal(2, Host.ServerCount(CHARGE_ID));
            // 3 - 2 + 1 leaves 2; spending 3 would give -1 and is refused, as is a change of 0,
            // and neither touches the count.
            Assert.False(item.addItemCount(-3));
            Assert.False(item.addItemCount(0));
            Assert.Equal(2, item.getItemCount());
        }

        [Fact]
        public void SetItemCountReachesTheServer()
        {
            Host.Start();
            ChargeItem item = Load(Host.ME, 1, 5);
            // The item loads full at 5, and the set to 2 reaches the server.
            Assert.True(item.setItemCount(2));
            Host.Pump();
            Assert.Equal(2, item.getItemCount());
            Assert.Equal(2, Host.ServerCount(CHARGE_ID));
        }

        [Fact]
        public void ANewItemCreditsTheTimeThatPassedWhileAway()
        {
            Host.Start();
            ChargeItem item = Load(Host.ME, 2, 3);
            item.Update();
            item.addItemCount(-1);
            Thread.Sleep(1100);
            // Spent one second into the interval: the time item's attr holds that second.
            item.addItemCount(-1);
            Host.Pump();
            Thread.Sleep(1200);
            // The new item loads 1 and gains a unit on its first Update: the recorded second plus
            // the 1.2 s since make at least one two-second interval, where 1.2 s alone would not.
            ChargeItem later = Load(Host.ME, 2, 3);
            Assert.Equal(1, later.getItemCount());
            Assert.Equal(ChargeItem.UPDATE_STATE_SYNC, later.Update());
            Assert.Equal(2, later.getItemCount());
        }
    }
}
