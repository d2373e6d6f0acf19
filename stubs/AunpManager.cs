// Stand-in for the Aunp client SDK's AunpManager. There is no network: the host starts it with
// the in-process game server stand-in, and each call of update() from the host's loop hands the
// queued requests to that server and runs their callbacks.
using System.Collections.Generic;
using Aunp.Base;
using Aunp.Server;

namespace Aunp
{
    public class AunpManager
    {
        private static AunpManager instance;

        private GameServer server;
        private Queue<BasePacket> requests = new Queue<BasePacket>();

        public static AunpManager Instance()
        {
            if (instance == null)
            {
                instance = new AunpManager();
            }
            return instance;
        }

        public bool isRun()
        {
            return server != null;
        }

        /// <summary>
        /// Only queues the packet; it is answered by a later update().
        /// </summary>
        public void addRequest(BasePacket packet)
        {
            requests.Enqueue(packet);
        }

        /// <summary>
        /// For the host: connects to the server, dropping any request left from an earlier run.
        /// </summary>
        public void start(GameServer server)
        {
            this.server = server;
            requests.Clear();
        }

        public void stop()
        {
            server = null;
        }

        /// <summary>
        /// For the host's loop: answers the queued requests in order, including those that a
        /// callback queues meanwhile, and runs each packet's callback after its reply.
        /// </summary>
        public void update()
        {
            while (server != null && requests.Count > 0)
            {
                BasePacket packet = requests.Dequeue();
                server.answer(packet);
                packet.onResult();
            }
        }
    }
}
