// Replacement for the maker's notification service: keeps each entry it is given.
using System.Collections.Generic;

namespace CalroVex.MercuryCommonNotificationService
{
    public class NotificationService : INotificationService
    {
        private readonly object _lock = new object();

        public List<NotificationEntry> Entries { get; } = new List<NotificationEntry>();

        public void LogErrorMessage(ushort id, string message)
        {
            Add(NotificationLevel.Error, id, message, false);
        }

        public void LogWarningMessage(ushort id, string message)
        {
            Add(NotificationLevel.Warning, id, message, false);
        }

        public void LogInfoMessage(ushort id, string message)
        {
            Add(NotificationLevel.Info, id, message, false);
        }

        public void LogDebugButtonPressMessage(string message)
        {
            Add(NotificationLevel.DebugButtonPress, 0, message, false);
        }

        public void LogDebugMessage(string message, bool toUser = false)
        {
            Add(NotificationLevel.Debug, 0, message, toUser);
        }

        public List<NotificationEntry> Snapshot()
        {
            lock (_lock)
            {
                return new List<NotificationEntry>(Entries);
            }
        }

        private void Add(NotificationLevel level, ushort id, string message, bool toUser)
        {
            lock (_lock)
            {
                Entries.Add(new NotificationEntry(level, id, message, toUser));
            }
        }
    }

    public class NotificationEntry
    {
        public NotificationEntry(NotificationLevel level, ushort id, string message, bool toUser)
        {
            Level = level;
            Id = id;
            Message = message;
            ToUser = toUser;
        }

        public NotificationLevel Level { get; }
        public ushort Id { get; }
        public string Message { get; }
        public bool ToUser { get; }
    }

    public enum NotificationLevel
    {
        Error,
        Warning,
        Info,
        DebugButtonPress,
        Debug
    }
}
