using PureMVC.Interfaces;
using PureMVC.Patterns;


namespace PureMVC.Patterns
{
    /**
     * A base <code>IProxy</code> implementation.
     * 
     * <P>
     * In PureMVC, <code>IProxy</code> implementors assume these responsibilities:
     * <UL>
     * <LI> Implement a common method which returns the name of the Proxy.</LI>
     * <LI> Provide methods for setting and getting the data object.</LI>
     * </UL>
     * </P>
     * 
     * <P>
     * Additionally, <code>IProxy</code>s typically:
     * <UL>
     * <LI> Maintain references to one or more pieces of model data.</LI>
     * <LI> Provide methods for manipulating that data.</LI>
     * <LI> Generate <code>Notifications</code> when their model data changes.</LI>
     * <LI> Expose their name as a <code>static const</code> called <code>NAME</code>, 
     *      if they are not instantiated multiple times.</LI>
     * <LI> Encapsulate interaction with local or remote services used 
     *      to fetch and persist model data.</LI>
     * </UL>
     * </P>
     */

    public class Proxy : Notifier, IProxy
    {
        /// <summary>
        /// The name of the proxy
        /// </summary>
        public static string NAME = "Proxy";
        /// <summary>
        /// The name of the proxy
        /// </summary>
        protected string m_proxyName;
        /// <summary>
        /// The data that the proxy deals with.
        /// </summary>
        protected object m_data;

        /**
		 * Create a new <c>Proxy</c>. 
		 */
        public Proxy() : this(NAME, null) {}

        /**
		 * Create a new <c>Proxy</c>. 
		 *
		 * <P>
		 * Initialize this <code>Proxy</code> instance with a <code>name</code>.</P>
		 *
		 * @param proxyName the <code>Proxy</code> instance's name.
		 */
        public Proxy(string proxyName) : this(proxyName, null) {}

        /**
		 * Create a new <c>Proxy</c>. 
		 *
		 * <P>
		 * Initialize this <code>Proxy</code> instance with a <code>name</code> and a 
		 * <code>data</code>.</P>
		 *
		 * @param proxyName the <code>Proxy</code> instance's name.
		 * @param data the data to be managed by this <code>Proxy</code> instance.
		 */
        public Proxy(string proxyName, object data)
        {
            // A null name falls back to NAME as it reads at construction time. NAME is a static
            // field, not a constant, so assigning it changes the default for proxies created
            // afterwards.
            m_proxyName = (proxyName != null) ? proxyName : NAME;
            // Null data leaves m_data at its default of null, so the result is the same as
            // assigning it directly.
            if (data != null)
            {
                m_data = data;
            }
        }

        /** 
		 * Override to provide your own custom <c>Proxy</c> registration specific actions.
		 */
        public virtual void OnRegister()
        {
        }

        /** 
		 * Override to provide your own <c>Proxy</c> removal specific actions.
		 */
        public virtual void OnRemove()
        {
        }

        /** 
		 * Get the name of the <c>Proxy</c>.
		 *
		 * @return the Proxy name
		 */
        public virtual string ProxyName
        {
            // Set only by the constructor. There is no setter, so the name stays fixed for the
            // life of the proxy.
            get { return m_proxyName; }
        }

        /** 
		 * Set the data.
		 * 
		 * @param the data to be set.
		 */
        public virtual object Data
        {
            // Setting Data sends no notification, so subclasses that need one must send it
            // themselves.
            set { m_data = value; }
            get { return m_data; }
        }
    }
}
