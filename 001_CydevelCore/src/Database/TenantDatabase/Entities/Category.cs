using System;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Resources.Strings;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.TenantDatabase.Entities
{
    /// <summary>
    /// A catalogue category, in the layout of TenantDatabaseMigrationBase.V47Entities.Category.
    /// The three well-known ids are the same Guids in every layout. Whether it is hidden and where
    /// the user put it come from the price list's services, bound by InitProviders.
    /// </summary>
    public class Category
    {
        public static readonly Guid AllCategoriesId = new Guid("0926b689-6a72-4563-a4ac-d32699de57e0");
        public static readonly Guid WithoutCategoryId = new Guid("844bae73-725f-45d2-8c2c-5d966faa3043");
        public static readonly Guid RootCategoryId = new Guid("8344e58a-51a4-4077-9765-8a9c08c49065");

        /// <summary>
        /// The folder of the products that have no category. Its default place is after every
        /// category from the server.
        /// </summary>
        public static readonly Category WithoutCategory = new Category
        {
            Id = WithoutCategoryId,
            Position = int.MaxValue,
            Title = CommonResources.without_category,
        };

        private PriceList.PriceElementHiddenProvider _priceElementHiddenProvider;
        private PriceList.CategoryOrderPositionProvider _categoryOrderPositionProvider;

        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid ParentId { get; set; }

        public decimal Position { get; set; }

        public string Title { get; set; }

        public string PictureUrl { get; set; }

        [Ignore]
        [JsonIgnore]
        public bool IsHidden
        {
            get => PriceElementHiddenProvider.IsHidden;
            set => PriceElementHiddenProvider.IsHidden = value;
        }

        /// <summary>
        /// The place the user gave the category, or its own Position where the user gave none;
        /// setting it stores a place of the user's.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public decimal TruePosition
        {
            get => CategoryOrderPositionProvider.HasLocalPosition ? CategoryOrderPositionProvider.Position : Position;
            set => CategoryOrderPositionProvider.Position = value;
        }

        public void InitProviders(PriceList priceList)
        {
            if (priceList == null)
                throw new ArgumentNullException(nameof(priceList));
            InitProviders(priceList._priceElementHiddenService, priceList._categoryOrderPositionService);
        }

        /// <summary>
        /// Binds the category to the services; binding again (as the shared WithoutCategory is,
        /// once for each price list) replaces the earlier binding.
        /// </summary>
        public void InitProviders(IPriceElementHiddenService priceElementHiddenService,
            ICategoryOrderPositionService categoryOrderPositionService)
        {
            if (priceElementHiddenService == null)
                throw new ArgumentNullException(nameof(priceElementHiddenService));
            if (categoryOrderPositionService == null)
                throw new ArgumentNullException(nameof(categoryOrderPositionService));
            _priceElementHiddenProvider = new PriceList.PriceElementHiddenProvider(priceElementHiddenService, Id);
            _categoryOrderPositionProvider = new PriceList.CategoryOrderPositionProvider(categoryOrderPositionService, Id);
        }

        private PriceList.PriceElementHiddenProvider PriceElementHiddenProvider =>
            _priceElementHiddenProvider ?? throw new InvalidOperationException("The category's providers are not initialised.");

        private PriceList.CategoryOrderPositionProvider CategoryOrderPositionProvider =>
            _categoryOrderPositionProvider ?? throw new InvalidOperationException("The category's providers are not initialised.");
    }
}
