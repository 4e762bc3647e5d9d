/*
 * Read-only view of one chat event, filled by EventImpl from the event JSON.
 */
using System;
using QuaneLin.Client.Interfaces;

namespace QuaneLin.Client.Interfaces
{
    /// <summary>
    /// Chat event.
    /// </summary>
    public partial interface ChatEvent
    {
        String getType();
        String getRoomid();
        String getSenderid();
        String getContent();
        String getTimestamp();
    }
}
