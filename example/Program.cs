// Does a game's part with the stand-ins in stubs/: a rechargeable item spent and recharged in a
// game loop, then a friend list synced with the server.
using System;
using System.Threading;
using Aunp;
using Aunp.Data;
using Aunp.Server;
using AunpEx.Item;
using AunpEx.User;

GameServer server = new GameServer();
server.addUser("auth-me", "me", "Me", "me.png");
server.addUser("auth-ann", "ann", "Ann", "ann.png");
server.addUser("auth-bob", "bob", "Bob", "bob.png");
AunpManager manager = AunpManager.Instance();
manager.start(server);

// One unit every two seconds, at most 3.
ChargeItem energy = new ChargeItem("auth-me", new BaseItem(1, 100), new BaseItem(1, 101), 2, 3);
long shownCount = -1;
int shownRemain = -1;
for (int frame = 0; frame < 120; frame++)
{
    manager.update();
    energy.Update();
    if (frame == 10 || frame == 20)
    {
        Console.WriteLine("spend 1: " + energy.addItemCount(-1));
    }
    if (energy.getItemCount() != shownCount || energy.getRemainTime() != shownRemain)
    {
        shownCount = energy.getItemCount();
        shownRemain = energy.getRemainTime();
        Console.WriteLine("frame " + frame + ": count " + shownCount + ", next in " + shownRemain + " s");
    }
    Thread.Sleep(50);
}

UserFriendManager friends = new UserFriendManager();
friends.AddFriend("ann", "Ann", "ann.png");
friends.AddFriend("bob", "Bob", "bob.png");
// The first sync adds the local friends on the server; the second finds them there and fills
// in their AuthSeq.
for (int round = 1; round <= 2; round++)
{
    friends.Sync("auth-me", (error, step) => Console.WriteLine("friend sync: " + step + ", error " + error));
    manager.update();
    foreach (BaseUser friend in friends.getFriends())
    {
        Console.WriteLine("  " + friend.LoginID + " (" + friend.NickName + "): AuthSeq " + friend.AuthSeq);
    }
}
manager.stop();
