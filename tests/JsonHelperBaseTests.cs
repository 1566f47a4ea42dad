/*
 * Checks that creating a minimal JsonHelperBase subclass with an empty converter list throws
 * TypeInitializationException, which .NET raises when static initialization of a type fails.
 */
using System;
using System.Collections.Generic;
using Brimerel.Adapt.Util;
using Newtonsoft.Json;
using Xunit;

namespace Brimerel.Adapt.Util.Tests
{
    public class JsonHelperBaseTests
    {
        private class Helper : JsonHelperBase
        {
            public Helper() : base(new List<JsonConverter>())
            {
            }
        }

        [Fact]
        public void DerivedClassCannotInitializeWithoutTheLicence()
        {
            Assert.Throws<TypeInitializationException>(() => new Helper());
        }
    }
}
