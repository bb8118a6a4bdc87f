/*
 * Compares squared distance against the threshold, so the default 0.001 accepts distances below
 * about 0.0316.
 */
using UnityEngine;

namespace JallaFen {
    public static class VectorExtensions {
        public static bool Approximately(this Vector3 vector, Vector3 other, float threshold = 0.001f) {
            return Vector3.SqrMagnitude(vector - other) < threshold;
        }

        public static bool Approximately( this Vector2 vector, Vector2 other, float threshold = 0.001f ) {
            return Vector2.SqrMagnitude( vector - other ) < threshold;
        }
    }
}
