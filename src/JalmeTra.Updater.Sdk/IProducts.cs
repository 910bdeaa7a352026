/*
 * Product client contract with just the inherited create, read, update and delete calls.
 */
using JalmeTra.Updater.Dto.Products;

namespace JalmeTra.Updater.Sdk;

public interface IProducts : ICrudApi<ProductDto, CreateUpdateProductDto>
{
}
