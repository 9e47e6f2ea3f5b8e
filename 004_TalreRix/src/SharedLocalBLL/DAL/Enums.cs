namespace TalreRix.SharedLocalBLL.DAL
{
    public enum CloudEmailSendingMode
    {
        CloudAsCopy,
        AsOnlyRecipient
    }

    public enum NotificationDeliveryMode
    {
        Cloud,
        Smtp,

        SMTP = Smtp,
    }

    /// <summary>
    /// Compared as an int against TransNotificationSettings.Status.
    /// </summary>
    public enum CommonNotificationStatus
    {
        Disabled = 0,
        Enabled = 1
    }


    ///labels BEGIN:BannerId{dbo.Taskbar}
    public enum BannerId
    {
        ///labels *Информация о доступных обновлениях
        VersionApplicability = 1,
        ///labels *Скоро закончится подписка на облако
        SubscriptionEnds = 2,
        ///labels *Места осталось мало, выполнение копий невозможно
        DiskOverdraft = 3,
        Azure = 4,
        TrialExpires = 5,
        TrialExpired = 6,
        UploadStop = 7,
        SubscriptionExpired = 8,

        Overdraft = DiskOverdraft,
    }
    ///labels END:BannerId{dbo.Taskbar}

    ///labels BEGIN:BannerSeverity
    public enum BannerSeverity
    {
        /// и статическая выноска
        info = 0,
        warning,
        Important = 2,
        Critical = 3,
        Unknown = -1,

        Info = info,
        Information = info,
        Warning = warning,
        Error = Critical,
    }

}
