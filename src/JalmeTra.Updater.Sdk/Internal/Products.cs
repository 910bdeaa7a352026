/*
 * Product client: everything comes from CrudApi, at the endpoint "v1/Products".
 */
using JalmeTra.Updater.Dto.Products;
using System.Net.Http;

namespace JalmeTra.Updater.Sdk.Internal;

internal class Products(
	HttpClient client)
	: CrudApi<ProductDto, CreateUpdateProductDto>(client), IProducts;
