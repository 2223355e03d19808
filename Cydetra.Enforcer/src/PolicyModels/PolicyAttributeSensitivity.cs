namespace Cydetra.Enforcer.PolicyModels
{
    /// <summary>
    /// How sensitive the values of an attribute are, from least to most. Unknown is for values
    /// whose sensitivity nobody declared.
    /// </summary>
    public enum PolicyAttributeSensitivity
    {
        Unknown,
        NonSensitive,
        Confidential,
        Sensitive,
        PII
    }
}
