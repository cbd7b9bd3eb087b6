namespace CyvaLix.DataObjects
{
    /// <summary>
    /// The device's push registration, carrying its push handle.
    /// </summary>
    public class DeviceNotificationsRegistration
    {
        public string Handle { get; set; }
    }
}
