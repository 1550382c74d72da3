/*
 * A disposable grouping of products into folders under one mode. The settable CurrentCriterion
 * holds a Guid, and the folders, the current folder's elements and products, and every criterion
 * are exposed as list data.
 */
using System;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.PriceList
{
    public interface IProductsGroupBy : IDisposable
    {
        ProductsGroupByMode Mode { get; }
        Guid CurrentCriterion { get; set; }
        IListData<IFolderElement> CurrentFolderElements { get; }
        /// <summary>
        /// Tests a folder element against the current folder criterion and returns a bool.
        /// </summary>
        bool TestProductForCurrentFolderCriterion(IFolderElement folderElement);
        IListData<IFolder> Folders { get; }
        IListData<Product> FolderProducts { get; }
        IListData<IFolder> AllCriteria { get; }
    }
}
