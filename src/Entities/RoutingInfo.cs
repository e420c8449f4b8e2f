namespace Renlerio.NetSuite.Core.Entities
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Common;
    using MPC.Common.Integration.NetSuite;

    public class RoutingInfo
    {
        #region Properties

        /// <summary>
        /// Return the Root Assembly from the LDM used for Deployment
        /// </summary>
        public XElement AssemblyElem { get; set; }

        /// <summary>
        /// Return the SeriesIdentifier
        /// </summary>
        public SeriesIdentifier SeriesIdentifier { get; set; }

        /// <summary>
        /// Return the Name of the Routing
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Return the RootPartnumber of the SeriesIdentifier
        /// </summary>
        public string Item { get; set; } 

        /// <summary>
        /// Return the NetSuite Route
        /// </summary>
        public NsRecord Route { get; set; }

        /// <summary>
        /// Return List of Locations used for setting up Location based Dynamic Routes
        /// </summary>
        public List<string> LocationList { get { return _locationList; }}

        private List<string> _locationList = new List<string>();

        #endregion

        #region Constructor

        public RoutingInfo()
        {}

        public RoutingInfo(NsRecord route)
        {
            Route = route;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only the assembly element and series id are stored. The config element and version are
        /// accepted but not used here.
        /// </summary>
        public void PopulatePropertiesFromXml(XElement sourceElement, XElement configElement, SeriesIdentifier seriesId, NsVersion version)
        {
            AssemblyElem = sourceElement;
            SeriesIdentifier = seriesId;
        }
        #endregion
    }
}
