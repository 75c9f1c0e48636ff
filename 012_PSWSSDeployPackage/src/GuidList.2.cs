namespace PS_WSSDeploy_Package
{
    static class GuidList
    {
        public const string guidPS_WSSDeploy_PackagePkgString = "c31991b1-6efc-404a-ac5d-2c16d1063816";
    }
}
