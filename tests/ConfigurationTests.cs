/*
 * Checks that GetRelationshipAsString gives every relationship as a JSON array for an empty
 * external type, the matching one as an object for a known type, and "{}" with a null out value
 * for an unknown type. The out values are the same instances the configuration holds.
 */
using System.Collections.Generic;
using MFiles.ArcGIS.Desktop.AddIn.Configuration;
using Xunit;

namespace Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void RelationshipsAreFoundByExternalType()
        {
            var parcels = new RelationShip { webmapId = "w1", viewId = 101, externalType = "Parcels" };
            var configuration = new Configuration { objectTypeRelationships = new List<RelationShip> { parcels } };

            Assert.Equal("[{\"externalType\":\"Parcels\",\"webmapId\":\"w1\",\"viewId\":101}]", configuration.GetRelationshipAsString("", out object all));
            Assert.Same(configuration.objectTypeRelationships, all);
            Assert.Equal("{\"externalType\":\"Parcels\",\"webmapId\":\"w1\",\"viewId\":101}", configuration.GetRelationshipAsString("Parcels", out object one));
            Assert.Same(parcels, one);
            Assert.Equal("{}", configuration.GetRelationshipAsString("Roads", out object none));
            Assert.Null(none);
        }
    }
}
