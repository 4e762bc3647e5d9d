using System;
using System.Linq;
using QuaneLin.Client;
using QuaneLin.Client.Persistence;

namespace QuaneLin.Client.Interfaces
{
    /// <summary>
    /// The Api interface for a team chat bot. This interface should provide functionality needed to be performed by a team chat
    /// bot. The API does not make any actual calls to the endpoint, instead it strings the chatlets together to enhance the efficiency
    /// of calls being made.
    /// </summary>
    public abstract class TorvenorAPI
    {
        /// <summary>
        /// Sets the team chat username.
        /// </summary>
        /// <param name="email">Email.</param>
        public abstract TorvenorAPI setEmail(String email);
        /// <summary>
        /// Returns the email for the bot
        /// </summary>
        /// <returns>The email.</returns>
        public abstract string getEmail();
        /// <summary>
        /// Sets the team chat password.
        /// </summary>
        /// <param name="password">Password.</param>
        public abstract TorvenorAPI setPassword(String password);
        /// <summary>
        /// Starts receiveing events, and calls the methods of the callback interface(the object).
        /// </summary>
        /// <param name="wf">Callback handler.</param>
        /// <returns></returns>
        public abstract TorvenorAPI startReceivingEvents(Object wf);
        /// <summary>
        /// Stops receiving events, but does not cause a silence.
        /// </summary>
        public abstract TorvenorAPI stopReceivingEvents();
        /// <summary>
        /// Performs the given room. Performing includes copying over all the objects in the room, and does a copy to refress the room object.
        /// </summary>
        /// <param name="room">Room.</param>
        public abstract TorvenorAPI perform(Room room);
        /// <summary>
        /// Updates a flowlet in the client as well as in the server.
        /// </summary>
        public abstract TorvenorAPI updateFlowlet(Flowlet wf);
        /// <summary>
        /// Data management object to querey and update engine/workflow related data.
        /// </summary>
        /// <returns>The data.</returns>
        public abstract BotData data();
        /// <summary>
        /// Object factory.
        /// </summary>
        /// <returns>The objects.</returns>
        public abstract Factory objects ();
        /// <summary>
        /// The context of an executing bot. This involves a room, and the message that caused this bot to run
        /// </summary>
        /// <returns>The context.</returns>
        public abstract Context context ();

        /// <summary>
        /// Stores the server endpoint that every later server call is built from, so it must be set
        /// before startReceivingEvents or perform.
        /// </summary>
        public abstract TorvenorAPI setEndPoint(string endpoint);

        /// <summary>
        /// Returns a TorvenorAPI object from the given filename.
        /// </summary>
        /// <returns>The file.</returns>
        /// <param name="filename">Filename.</param>
        public static TorvenorAPI fromFile(String filename) {
            // Always builds a file-backed implementation; use
            // TorvenorAPIImpl.withCustomPersistence for any other storage.
            return TorvenorAPIImpl.fromFile (filename);
        }

        /// <summary>
        /// Posts into the room of the current context. On the root API that context wraps
        /// NoContextImpl, so this only has a real room inside a handler's contextual API.
        /// </summary>
        public TorvenorAPI performPostInCurrentRoom(Chatlet c){
            return perform(context().currentRoom().post(c));
        }
    }
}
