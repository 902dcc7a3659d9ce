namespace Jotunn.Configs;

public class ConfigurationManagerAttributes { }
public class RequirementConfig { }
