// Stand-in for SharpMap.Layers (SharpMap is not served): VectorLayer, a named layer over an
// IProvider whose Envelope is the provider's extents.
using SharpMap.Data.Providers;
using SharpMap.Geometries;

namespace SharpMap.Layers
{
    public class VectorLayer
    {
        public VectorLayer(string layername) { LayerName = layername; }

        public VectorLayer(string layername, IProvider dataSource) : this(layername) { DataSource = dataSource; }

        public string LayerName { get; set; }

        public IProvider DataSource { get; set; }

        public BoundingBox Envelope => DataSource.GetExtents();
    }
}
