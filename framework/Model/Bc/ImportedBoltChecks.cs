namespace RFC.Bolts
{
    public static class ApplyBoltPropertyValidator
    {
        /// <summary>True when the pair is an imported-bolt node and bolt data: the data then replaces the node's bolt data rather than being applied per stage.</summary>
        public static bool Validate(System.Tuple<GeometryNode, PropertyData> nodeProperty, out ImportedBoltGeometryNode node, out BoltDataLE boltData)
        {
            node = nodeProperty?.Item1 as ImportedBoltGeometryNode;
            boltData = nodeProperty?.Item2 as BoltDataLE;
            return node != null && boltData != null;
        }
    }
}
