/*
 * A message that NotificationDataAccess queues; channel and content type are stored by member
 * name, such as Email and Html.
 */
namespace Dorrevio.Net.Models.Notification
{
    public enum NotificationChannel
    {
        Email
    }

    public enum ContentType
    {
        Html
    }

    public record NotificationAddressee(string Address, string Name);

    public class NotificationMessage
    {
        public NotificationMessage(NotificationChannel channel)
        {
            Channel = channel;
        }

        public NotificationChannel Channel { get; }
        /// <summary>
        /// Starts empty rather than null, so joining the addresses works even when nothing was
        /// added.
        /// </summary>
        public List<NotificationAddressee> Recipients { get; set; } = new();
        public ContentType ContentType { get; set; }
        public string? Subject { get; set; }
        public string? Body { get; set; }
    }
}
