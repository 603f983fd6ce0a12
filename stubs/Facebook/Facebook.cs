// Stand-in for the Facebook SDK: STM.cs imports Facebook.Unity but calls nothing from it.
namespace Facebook.Unity { }
