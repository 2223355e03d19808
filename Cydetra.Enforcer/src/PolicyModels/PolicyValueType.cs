namespace Cydetra.Enforcer.PolicyModels
{
    /// <summary>
    /// The data types an attribute of a policy may have
    /// </summary>
    public enum PolicyValueType
    {
        String,
        Integer,
        Double,
        Boolean,
        DateTime,
        Time,
        Date,
        Duration,
        Money
    }
}
