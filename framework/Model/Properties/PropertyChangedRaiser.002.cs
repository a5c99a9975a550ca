namespace RFC
{
    public partial class PropertyChangedRaiser
    {
        /// <summary>Tells listeners that the named member changed in place (the same object, new contents).</summary>
        public void InvokeChangelessEvent(string propertyName) => RaisePropertyChanged(propertyName);
    }
}
