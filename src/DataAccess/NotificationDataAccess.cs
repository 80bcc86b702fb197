/*
 * Stores a NotificationMessage as one Notification row, flattening its recipients and enums to
 * text.
 */
using Dorrevio.Net.Models.Notification;
using Dorrevio.Net.Utility;

namespace Dorrevio.Net.DataAccess
{
    public static class NotificationDataAccess
    {
        /// <summary>
        /// Queues the message as a Notification row, for the mailer to send.
        /// </summary>
        public static void SendNotification(NotificationMessage message)
        {
            using (new ScopeLog())
            {
                // Only the recipients' addresses are kept, joined by ";", and an empty list gives
                // an empty string; a null subject or body is stored as empty text.
                Database.Execute(
                    "INSERT INTO Notification(Channel, Recipients, ContentType, Subject, Body) " +
                    "VALUES($p0, $p1, $p2, $p3, $p4)",
                    message.Channel.ToString(),
                    string.Join(";", message.Recipients.Select(r => r.Address)),
                    message.ContentType.ToString(),
                    message.Subject ?? "",
                    message.Body ?? "");
            }
        }
    }
}
