using System;
using Xunit;
public class SmokeTests { [Fact] public void Runs() { Assert.Equal("ab...", "abcdefgh".ToShortString(5)); } }
