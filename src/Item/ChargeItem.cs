/*
 * Keeps a count that grows by one unit every chargeSec seconds, up to an optional cap, together
 * with a second item whose attribute holds the seconds already spent toward the next unit. The
 * constructor sends an info request, and its reply reaches onCallbackResult, which calls setInit;
 * until then isLoad is false and the getters return 0. After that, Update is called repeatedly.
 * Each call advances an estimated server time by the local time that has passed, adds whole
 * periods to the count and sends the increment with the leftover seconds.
 */
using System;
using Aunp;
using Aunp.Base;
using Aunp.Data;
using Aunp.Packet;
using Aunp.Utils;

namespace AunpEx.Item
{
    public class ChargeItem
    {

        #region Constants

        /// <summary>
        /// Results of Update: NONE when no full period passed, MAXCOUNT at the cap, WITHOUTSYNC or
        /// SYNC when units were added and a request could not or could be queued, and INIT before
        /// loading.
        /// </summary>
        public const int UPDATE_STATE_NONE = 0;
        public const int UPDATE_STATE_MAXCOUNT = 1;
        public const int UPDATE_STATE_WITHOUTSYNC = 3;
        public const int UPDATE_STATE_SYNC = 4;
        public const int UPDATE_STATE_INIT = 5;

        #endregion

        #region Fields

        /// <summary>
        /// Estimated server time, moved forward by the local time that has passed since
        /// oldLocalTime.
        /// </summary>
        private DateTime nowDate;
        /// <summary>
        /// Server time at which the current charge period started.
        /// </summary>
        private DateTime oldDate;

        private BaseItem chargeItem;
        private BaseItem timeItem;

        private int chargeSec;

        private DateTime oldLocalTime;
        /// <summary>
        /// Cap on the count; 0 means no cap, since every comparison checks for 0 first.
        /// </summary>
        private long itemMaxCount;


        private string authID;

        private bool isLoad;

        #endregion
        public ChargeItem(string authid, BaseItem chargeItem,
            BaseItem timeItem, int chargeSec, long itemMaxCount)
        {

            if (chargeItem == null)
            {
                throw new ArgumentNullException("chargeItem");
            }

            if (timeItem == null)
            {
                throw new ArgumentNullException("timeItem");
            }


            this.chargeSec = chargeSec;

            this.authID = authid;

            this.chargeItem = new BaseItem(chargeItem);
            this.timeItem = new BaseItem(timeItem);

            this.itemMaxCount = itemMaxCount;

            this.isLoad = false;

            // If the manager is not running or authid is empty, nothing is requested and the
            // object stays unloaded until Sync succeeds.
            sendItemInfoPacket();
        }



        /// <summary>
        /// Loads state from the itemsinfo reply. Without a stored charge item, the count starts at
        /// itemMaxCount and that amount is sent with operation 1. The period start is the time
        /// item's registration time moved back by its attribute, so 12:00:00 with 40 gives
        /// 11:59:20. Without a time item, the period start is the reply's server time.
        /// </summary>
        private void setInit(ItemInfo main, ItemInfo sub, string nowTime)
        {
            if (main == null)
            {
                chargeItem.setCount(itemMaxCount);
                sendItemDataPacket(1, itemMaxCount, 0);
            }
            else
            {
                chargeItem.setAttr(main.getAttr());
                chargeItem.setCount(main.getCount());
            }

            nowDate = TimeUtils.getServerTimeToDate(nowTime);

            if (sub == null)
            {
                oldDate = nowDate;
            }
            else
            {
                oldDate = TimeUtils.getServerTimeToDate(sub.getRegtime());
                oldDate = oldDate.AddSeconds(-sub.getAttr());
            }

            oldLocalTime = DateTime.Now;

            isLoad = true;
        }

        public void setAuthID(string authID)
        {
            this.authID = authID;
        }
        public string getAuthID()
        {
            return authID;
        }
        public void setChargeSec(int chargeSec)
        {
            this.chargeSec = chargeSec;
        }

        public int getChargeSec()
        {
            return this.chargeSec;
        }
        public void setItemMaxCount(long itemMaxCount)
        {
            this.itemMaxCount = itemMaxCount;
        }
        public long getItemMaxCount()
        {
            return this.itemMaxCount;
        }

        public BaseItem getItem()
        {
            return chargeItem;
        }


        /// <summary>
        /// Returns 0 before loading and also at the cap, because getTime then returns chargeSec.
        /// </summary>
        public int getRemainTime()
        {
            if (!isLoad)
            {
                return 0;
            }
            return this.chargeSec - getTime();
        }

        /// <summary>
        /// Gives the seconds into the current period without changing state: estimated server time
        /// minus oldDate, modulo chargeSec. For example, 130 seconds with chargeSec 60 gives 10.
        /// </summary>
        private int getTime()
        {
            if (itemMaxCount != 0)
            {
                if (chargeItem.getCount() >= itemMaxCount)
                {
                    return chargeSec;
                }
            }
            DateTime nowTime = nowDate + (DateTime.Now - oldLocalTime);

            long diffTime = (nowTime.Ticks - oldDate.Ticks) / TimeSpan.TicksPerSecond;
            return (int)(diffTime % chargeSec);
        }



        public int Update()
        {

            if (!isLoad)
            {
                return UPDATE_STATE_INIT;
            }

            int state = UPDATE_STATE_NONE;
            DateTime nowLocalTime = DateTime.Now;

            // nowDate advances on every call and oldLocalTime is reset before returning, so each
            // call adds only the local time since the previous one.
            nowDate = nowDate + (nowLocalTime - oldLocalTime);

            if (itemMaxCount != 0)
            {
                if (chargeItem.getCount() >= itemMaxCount)
                {
                    // Keeping the period start at the present means charging restarts from zero
                    // once the count drops below the cap.
                    oldDate = nowDate;
                    oldLocalTime = nowLocalTime;
                    return UPDATE_STATE_MAXCOUNT;
                }
            }

            long diffTime = (nowDate.Ticks - oldDate.Ticks) / TimeSpan.TicksPerSecond;

            long chargeCount = diffTime / chargeSec;


            if (chargeCount > 0)
            {
                long updateCount = chargeItem.getCount() + chargeCount;

                // The increment is cut to what fits: count 8, cap 10 and 5 periods send 2 and set
                // the count to 10.
                if (updateCount > itemMaxCount && itemMaxCount != 0)
                {
                    chargeCount = itemMaxCount - chargeItem.getCount();
                    updateCount = itemMaxCount;
                }
                chargeItem.setCount(updateCount);
                // Moving oldDate back by the leftover seconds keeps the partial period, so 130
                // seconds with chargeSec 60 adds 2 units and carries 10 seconds.
                int time = (int)diffTime % chargeSec;
                timeItem.setAttr(time);

                oldDate = nowDate;

                if (time != 0)
                {
                    oldDate = oldDate.AddSeconds(-time);
                }
                if (netUpdate(chargeCount, time))
                {
                    state = UPDATE_STATE_SYNC;
                }
                else
                {
                    state = UPDATE_STATE_WITHOUTSYNC;
                }
            }

            oldLocalTime = nowLocalTime;
            return state;
        }


        private bool netUpdate(long count, int time)
        {

            return sendItemDataPacket(1, count, time);
        }

        /// <summary>
        /// Queues one request holding the charge item under oper with amount itemcount, plus the
        /// time item with the leftover seconds as its attribute. oper is 0 from setItemCount, 1
        /// from charging and positive additions, and 2 from negative ones. Returns false if nothing
        /// could be queued.
        /// </summary>
        private bool sendItemDataPacket(int oper, long itemcount, int time)
        {
            if (!AunpManager.Instance().isRun())
            {
                return false;
            }

            if (string.IsNullOrEmpty(authID))
            {
                return false;
            }
            ItemsDataPacket packet = new ItemsDataPacket();

            packet.setmCallbackResult(this.onCallbackResult);
            packet.setAuthId(authID);

            packet.addItem(oper, chargeItem.getType(),
                chargeItem.getId(), 0, itemcount);
            packet.addItem(0, timeItem.getType(),
                timeItem.getId(), time, 0);

            AunpManager.Instance().addRequest(packet);

            return true;
        }

        



        private bool sendItemInfoPacket()
        {
            return sendItemInfoPacket(chargeItem.getId(), timeItem.getId());
        }

        private bool sendItemInfoPacket(int mainID, int subID)
        {
            if (!AunpManager.Instance().isRun())
            {
                return false;
            }

            if (string.IsNullOrEmpty(authID))
            {
                return false;
            }
            ItemsInfoPacket packet = new ItemsInfoPacket();

            packet.setmCallbackResult(this.onCallbackResult);
            packet.setAuthId(authID);

            packet.setCategory(2);

            packet.addValue(mainID);
            packet.addValue(subID);

            AunpManager.Instance().addRequest(packet);

            return true;
        }

        /// <summary>
        /// Error replies are only logged, so local state stays as it was. An itemsdata reply
        /// overwrites the local count with the one returned for its ID. Every itemsinfo reply,
        /// including the one after Sync, reinitializes through setInit.
        /// </summary>
        public void onCallbackResult(BasePacket packet)
        {
            if (packet.getError() != 0)
            {
                Log.e("CHARGE ITEM NET ERROR", Util.parseString(packet.getError()));
                return;
            }

            if (packet.getElementName().Equals("itemsdata"))
            {
                ItemsDataPacket dataPacket = (ItemsDataPacket)packet;

                for (int i = 0; i < dataPacket.getItemCount(); i++)
                {
                    ItemResult item = dataPacket.getResult(i);
                    if (chargeItem.getId() == item.getId())
                    {
                        chargeItem.setCount(item.getCount());
                    }
                }
            }
            else if (packet.getElementName().Equals("itemsinfo"))
            {
                ItemsInfoPacket infoPacket = (ItemsInfoPacket)packet;
                ItemInfo chargeInfo = null;
                ItemInfo timeInfo = null;
                for (int i = 0; i < infoPacket.getItemCount(); i++)
                {
                    ItemInfo item = infoPacket.getResult(i);
                    if (item.getId() == chargeItem.getId())
                    {
                        chargeInfo = item;
                    }
                    else if (item.getId() == timeItem.getId())
                    {
                        timeInfo = item;
                    }
                }

                setInit(chargeInfo, timeInfo, infoPacket.getTime());

            }
        }

        public long getItemCount()
        {
            if (!isLoad)
            {
                return 0;
            }
            return this.chargeItem.getCount();
        }

        /// <summary>
        /// Adds a signed amount and sends its size with operation 1 or 2, chosen by sign. A result
        /// below 0 is refused and nothing changes. Before loading, the base is 0. An amount of 0
        /// sends nothing and returns false.
        /// </summary>
        public bool addItemCount(long count)
        {
            long chargeCount = getItemCount() + count;

            if (chargeCount < 0)
            {
                return false;
            }
            this.chargeItem.setCount(chargeCount);
            if (count > 0)
            {
                return sendItemDataPacket(1, Math.Abs(count), getTime());
            }
            else if (count < 0)
            {
                return sendItemDataPacket(2, Math.Abs(count), getTime());
            }
            return false;
        }

        /// <summary>
        /// The count is not checked against 0 or the cap.
        /// </summary>
        public bool setItemCount(long count)
        {
            this.chargeItem.setCount(count);
            return sendItemDataPacket(0, count, getTime());
        }

        public bool Sync()
        {
            return sendItemInfoPacket();
        }
    }
}
