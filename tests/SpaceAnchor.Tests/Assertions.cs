/*
 * Compares vectors by a distance under 1e-3 and puts both, formatted by Vector3.ToString, in the
 * failure message.
 */
using UnityEngine;
using Xunit;

namespace SpaceAnchor.Tests
{
    internal static class Assertions
    {
        public static void Near(Vector3 expected, Vector3 actual) =>
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + ", got " + actual);
    }
}
