/*
 * Returns round-capped buffers of geometries through one shared instance, memoizing results for
 * exactly two buffer distances in separate caches keyed by the input geometry. Any other distance
 * is buffered afresh on every call.
 */
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Buffer;

namespace JALVATIA.ControleServices
{
    public sealed class BufferedGeometryProvider
    {
        private static readonly BufferedGeometryProvider instance = new BufferedGeometryProvider();

        private double buffersizeA = 0.0015;
        /// <summary>
        /// Math.Sqrt(2) * 0.002 is about 0.0028284, which rounds to 0.00283.
        /// </summary>
        private double buffersizeB = Math.Round(Math.Sqrt(2) * 0.002, 5);

        /// <summary>
        /// Keys are ordered by the geometries' own comparison, so an equal-comparing geometry finds
        /// an existing entry.
        /// </summary>
        private SortedDictionary<Geometry, Geometry> bufferedGeometriesA = new SortedDictionary<Geometry, Geometry>();
        private SortedDictionary<Geometry, Geometry> bufferedGeometriesB = new SortedDictionary<Geometry, Geometry>();

        private BufferedGeometryProvider() { }

        public Geometry AddBuffer(Geometry geometry, double buffer)
        {
            // Exact double comparison: only the identical value reaches a cache.
            if (buffer == buffersizeA)
            {
                Geometry g;
                if (bufferedGeometriesA.TryGetValue(geometry, out g))
                    return g;

                Geometry result = FDTFunctions.AddBuffer(geometry, buffer, EndCapStyle.Round);

                try
                {
                    // Results equal to their input are not cached, so those geometries are
                    // buffered again on each call.
                    if (!geometry.Equals(result))
                        bufferedGeometriesA.Add(geometry, result);
                }
                catch
                {
                }

                return result;
            }
            else if (buffer == buffersizeB)
            {
                Geometry g;
                if (bufferedGeometriesB.TryGetValue(geometry, out g))
                    return g;

                Geometry result = FDTFunctions.AddBuffer(geometry, buffer, EndCapStyle.Round);

                // Unlike the first cache, an exception from Add here reaches the caller.
                if (!geometry.Equals(result))
                    bufferedGeometriesB.Add(geometry, result);

                return result;
            }
            else
                return FDTFunctions.AddBuffer(geometry, buffer, EndCapStyle.Round);
        }

        public static BufferedGeometryProvider Instance
        {
            get
            {
                return instance;
            }
        }
    }
}
