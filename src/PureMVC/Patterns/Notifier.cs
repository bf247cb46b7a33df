using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
    /**
     * An implementation of the INotifier interface that holds a Facade.
     * 
     * <P>
     * <code>Command, Mediator and Proxy</code> all have a need to send <code>Notifications</code>.
     * </P>
     * 
     * <P>
     * The <code>INotifier</code> interface provides a common method called <code>SendNotification</code> 
     * that relieves implementation code of the necessity to actually construct 
     * Notifications. 
     * </P>
     * 
     * <P>
     * The <code>Notifier</code> class, which all of the above mentioned classes 
     * extend, also provides an initialized reference to the <code>Facade</code>
     * Multiton, which is required for the convienience method 
     * <code>SendNotification</code> to function.
     * </P>
     */

    public class Notifier : INotifier
    {
        protected IFacade Facade { get { return m_facade; } }
        /// <summary>
        /// Captured once when the object is constructed, so Facade.Instance must already be usable
        /// then. Every SendNotification goes to this captured instance, even if Facade.Instance
        /// later changes.
        /// </summary>
        private IFacade m_facade = PureMVC.Patterns.Facade.Instance;

        /**
		 * Send a notification.
		 *
		 * @param notificationName the name of the notification to send.
		 */
        public virtual void SendNotification(string notificationName)
        {
            // All overloads forward their arguments unchanged, so any checks on the name, body or
            // type happen in the facade.
            m_facade.SendNotification(notificationName);
        }

        /**
		 * Send a notification.
		 *
		 * @param notificationName the name of the notification to send.
	     * @param body the body o the notification to send.
		 */
        public virtual void SendNotification(string notificationName, object body)
        {
            m_facade.SendNotification(notificationName, body);
        }

        /**
		 * Send a notification.
		 *
		 * @param notificationName the name of the notification to send.
		 * @param body the body o the notification to send.
		 * @param type the type of the notification to send. 
		 */
        public virtual void SendNotification(string notificationName, object body, string type)
        {
            m_facade.SendNotification(notificationName, body, type);
        }
    }
}
