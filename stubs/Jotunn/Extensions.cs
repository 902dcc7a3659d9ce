namespace Jotunn.Extensions;
public static class Extensions { }
