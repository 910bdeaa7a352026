namespace DorriTix.Updater.Client.View;

/// <summary>
/// The release and test boxes share the ProductsBox view; these names let the view locator find it
/// from ReleaseProductsBoxVm and ReleaseCandidateProductsBoxVm.
/// </summary>
public class ReleaseProductsBox : ProductsBox;

/// <inheritdoc cref="ReleaseProductsBox" />
public class ReleaseCandidateProductsBox : ProductsBox;
