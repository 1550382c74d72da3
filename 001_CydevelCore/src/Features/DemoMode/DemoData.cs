/*
 * Supplies fixed demo values shaped like the server API results: an account, a user, and a partner
 * with two outlets, their price lists and one supplier. It also holds catalogue, price, stock,
 * sales and statistics data. Small records are built in code as static fields, while the bulk sets
 * are deserialized from JSON resource strings with Json.NET on every property read. The nested
 * classes read each other's static ids, so user and partner share Account.UserId and each outlet
 * takes its price list id from OutletPricesLists. TimeSeries and PaymentTypes generate random
 * statistics from a Random the caller passes in.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Sale.Domain;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Cydevel.Core.Resources.Strings;
using OtherPaymentType = Cydevel.Core.Features.Sale.Domain.OtherPaymentType;

namespace Cydevel.Core.Features.DemoMode
{
    public static class DemoData
    {
        /// <summary>
        /// Fixed sign-in values and ids for the demo account.
        /// </summary>
        public static class Account
        {
            public const string Tenant = "AsA2aZBoLl";

            public const string Login = "demo@cydevel.com";
            public const string Password = "<demo-password>";

            public const string AccessToken = "<demo-access-token>";
            public const string RefreshToken = "<demo-refresh-token>";

            /// <summary>
            /// User.Id, Partner.Id and Partner.Get.Id all take this value, so the demo user and
            /// partner share one Guid.
            /// </summary>
            public static Guid UserId = Guid.Parse("63559BC0-1FEF-4158-968E-AE4B94974F8E");
        }

        public static class User
        {
            /// <summary>
            /// Links the user to the partner and to both outlets by reading their static ids.
            /// Reading a nested class's static field runs that class's initializer first, so the
            /// ids are set when this initializer runs.
            /// </summary>
            public static Core.Api.Cydevel.Data.User Get = new Core.Api.Cydevel.Data.User
            {
                Id = Account.UserId,
                Name = Resources.Strings.DemoDataResources.userName,
                Surname = Resources.Strings.DemoDataResources.userSurname,
                Role = Core.Api.Cydevel.Data.UserRole.Partner,
                PartnerId = Partner.Id,
                IsBlocked = false,
                Outlets = new Guid[] { Outlets.Outlet1.Id, Outlets.Outlet2.Id },
                AvatarUrl = null,
                TimeDifference = TimeSpan.Zero
            };

            public static Guid Id = Account.UserId;
        }

        public static class Partner
        {
            /// <summary>
            /// Outlets and Suppliers refer to the same array instances as Outlets.Get and
            /// Suppliers.Get, so changes to those arrays show up here too. ReserveStoreId is a
            /// separate Guid from both outlet stores.
            /// </summary>
            public static Core.Api.Cydevel.Data.Partner Get = new Core.Api.Cydevel.Data.Partner
            {
                Id = Account.UserId,
                InternetFranchiseAllowed = false,
                IsBlocked = false,
                ReserveStoreId = Guid.Parse("27c0b2cd-6f67-4a3d-b0c0-2656f3a126c4"),
                Outlets = Outlets.Get,
                Suppliers = Suppliers.Get
            };

            public static Guid Id = Account.UserId;
        }

        public static class Outlets
        {
            /// <summary>
            /// Each record takes its flags and its store and price list ids from the matching
            /// Outlet1 or Outlet2 class, and its texts from localized resources. Those classes are
            /// therefore the one place to change these values.
            /// </summary>
            public static Core.Api.Cydevel.Data.Outlet[] Get = new Core.Api.Cydevel.Data.Outlet[]
            {
                new Core.Api.Cydevel.Data.Outlet
                {
                    Id = Outlet1.Id,
                    Country = Resources.Strings.DemoDataResources.outlet1Country,
                    City = Resources.Strings.DemoDataResources.outlet1City,
                    Address = Resources.Strings.DemoDataResources.outlet1Address,
                    Title = Resources.Strings.DemoDataResources.outlet1Title,
                    IsPickupPoint = Outlet1.IsPickupPoint,
                    StoreId = Outlet1.StoreId,
                    PriceListId = Outlet1.PriceListId,
                    AllowSubzeroSales = Outlet1.AllowSubzeroSales,
                    AdditionalPriceListIds = Outlet1.AdditionalPriceListIds
                },
                new Core.Api.Cydevel.Data.Outlet
                {
                    Id = Outlet2.Id,
                    Country = Resources.Strings.DemoDataResources.outlet2Country,
                    City = Resources.Strings.DemoDataResources.outlet2City,
                    Address = Resources.Strings.DemoDataResources.outlet2Address,
                    Title = Resources.Strings.DemoDataResources.outlet2Title,
                    IsPickupPoint = Outlet2.IsPickupPoint,
                    StoreId = Outlet2.StoreId,
                    PriceListId = Outlet2.PriceListId,
                    AllowSubzeroSales = Outlet2.AllowSubzeroSales,
                    AdditionalPriceListIds = Outlet2.AdditionalPriceListIds
                }
            };

            /// <summary>
            /// For both demo outlets, StoreId equals the outlet Id.
            /// </summary>
            public static class Outlet1
            {
                public static Guid Id = Guid.Parse("9cc31dc9-b9e1-4386-a261-62b25678426f");
                public const bool IsPickupPoint = false;
                public static Guid StoreId = Guid.Parse("9cc31dc9-b9e1-4386-a261-62b25678426f");
                /// <summary>
                /// Depends on array order: Outlet1 takes the first price list and Outlet2 the
                /// second, so reordering OutletPricesLists.Get swaps them.
                /// </summary>
                public static Guid PriceListId = OutletPricesLists.Get[0].Id;
                public const bool AllowSubzeroSales = true;
                /// <summary>
                /// An empty array, so the outlet has no additional price lists.
                /// </summary>
                public static Guid[] AdditionalPriceListIds = new Guid[] { };
            }

            public static class Outlet2
            {
                public static Guid Id = Guid.Parse("83c2ea80-2d83-41b1-a72d-726466431736");
                public const bool IsPickupPoint = false;
                public static Guid StoreId = Guid.Parse("83c2ea80-2d83-41b1-a72d-726466431736");
                public static Guid PriceListId = OutletPricesLists.Get[1].Id;
                public const bool AllowSubzeroSales = true;
                public static Guid[] AdditionalPriceListIds = new Guid[] { };
            }
        }

        public static class OutletPricesLists
        {
            /// <summary>
            /// These titles are literal strings rather than the localized resources used for the
            /// other demo texts.
            /// </summary>
            public static OutletPricesList[] Get = new OutletPricesList[]
            {
                new OutletPricesList
                {
                    Id = Guid.Parse("6cd439e7-6c21-46b3-a5a3-13e5aecc0cd9"),
                    Title = "Основные цены, точка №1"
                },
                new OutletPricesList
                {
                    Id = Guid.Parse("0a05ba56-4a07-4b0f-a320-76432994063c"),
                    Title = "Основные цены, точка №2"
                }
            };
        }

        public static class Suppliers
        {
            /// <summary>
            /// Holds one supplier with only its Id set; Partner.Get.Suppliers refers to this array.
            /// </summary>
            public static Core.Api.Cydevel.Data.Supplier[] Get = new Core.Api.Cydevel.Data.Supplier[]
            {
                new Core.Api.Cydevel.Data.Supplier
                {
                    Id = Guid.Parse("f33ad434-eb49-49cc-b214-400748b8744f")
                }
            };
        }

        public static class Products
        {
            /// <summary>
            /// Deserializes the embedded JSON on every read, so each access pays for a parse and
            /// returns a new array that callers can change without affecting later reads. A
            /// malformed resource string surfaces as a Json.NET exception at read time.
            /// </summary>
            public static Core.Api.Cydevel.Data.Product[] Get
            {
                get
                {
                    return JsonConvert.DeserializeObject<Core.Api.Cydevel.Data.Product[]>(Resources.Strings.DemoDataResources.productsJson);
                }
            }
        }

        public static class Categories
        {
            /// <summary>
            /// Built in code on every read, so each access returns new Category instances. All
            /// three have ParentId set to Guid.Empty, and Position orders them 0, 1, 2.
            /// </summary>
            public static Core.Database.TenantDatabase.Entities.Category[] Get
            {
                get
                {
                    return new Category[]
                    {
                        new Category
                        {
                            Id = Guid.Parse("25eb59c0-893f-4f1a-9a0a-b20b0f290d1c"),
                            ParentId = Guid.Empty,
                            Title = Resources.Strings.DemoDataResources.zooCategoryTitle,
                            Position = 0,
                            PictureUrl = "https://pictogram.cdn.retail.example/api/v1/appdemo/images/cc22951b524249948195e9f03b96ceee"
                        },
                        new Category
                        {
                            Id = Guid.Parse("9b9c2960-539d-431a-9126-51f0e83010bd"),
                            ParentId = Guid.Empty,
                            Title = Resources.Strings.DemoDataResources.fruitsCategoryTitle,
                            Position = 1,
                            PictureUrl = "https://pictogram.cdn.retail.example/api/v1/appdemo/images/cc22851b524249948195e9f03b96ceee"
                        },
                        new Category
                        {
                            Id = Guid.Parse("14f7be6f-ea0a-4d11-a1c6-c80f582c4fa5"),
                            ParentId = Guid.Empty,
                            Title = Resources.Strings.DemoDataResources.vegetablesCategoryTitle,
                            Position = 2,
                            PictureUrl = "https://pictogram.cdn.retail.example/api/v1/appdemo/images/cc22051b524249948195e9f03b96ceee"
                        }
                    };
                }
            }
        }

        public static class Prices
        {
            /// <summary>
            /// Deserialized from the prices resource on each read, in the same way as Products.Get.
            /// </summary>
            public static Core.Api.Cydevel.Data.Price[] Get
            {
                get
                {
                    return JsonConvert.DeserializeObject<Core.Api.Cydevel.Data.Price[]>(Resources.Strings.DemoDataResources.pricesJson);
                }
            }
        }

        public static class StoreProductAmounts
        {
            /// <summary>
            /// Deserialized from the store amounts resource on each read into the AccountDatabase
            /// entity type.
            /// </summary>
            public static StoreProductAmount[] Get
            {
                get
                {
                    return JsonConvert.DeserializeObject<StoreProductAmount[]>(Resources.Strings.DemoDataResources.storeAmountsJson);
                }
            }
        }

        public static class Sales
        {
            /// <summary>
            /// Deserialized from the sales resource on each read.
            /// </summary>
            public static Core.Api.Cydevel.Data.StatisticSale[] Get
            {
                get
                {
                    return JsonConvert.DeserializeObject<Core.Api.Cydevel.Data.StatisticSale[]>(Resources.Strings.DemoDataResources.salesJson);
                }
            }
        }

        public static class StatisticsProducts
        {
            /// <summary>
            /// Deserialized from the statistics products resource on each read.
            /// </summary>
            public static Core.Api.Cydevel.Data.StatisticProduct[] Get
            {
                get
                {
                    return JsonConvert.DeserializeObject<Core.Api.Cydevel.Data.StatisticProduct[]>(Resources.Strings.DemoDataResources.statisticsProductsJson);
                }
            }
        }

        public static class TimeSeries
        {
            /// <summary>
            /// Builds 12 points for one calendar day, one every two hours at 0, 2, …, 22 o'clock.
            /// Time keeps only the year, month and day of the argument, so its time of day is
            /// dropped and the Kind is Unspecified. Sales.Count and Total.Count are fixed at 10,
            /// and every other value is rand.NextDouble() scaled to [0, 100), or to [0, 399.99) for
            /// Price. Values are drawn from rand in a fixed order, so a seeded Random yields the
            /// same series each time.
            /// </summary>
            public static Core.Api.Cydevel.Data.Series[] GetSeriesInDay(DateTime day, Random rand)
            {
                var result = new List<Series>();

                for (int i = 0; i < 24; i += 2)
                {
                    result.Add(new Series
                    {
                        Refunds = new SeriesBlock
                        {
                            Amount = (decimal)(100 * rand.NextDouble()),
                            Average = (decimal)(100 * rand.NextDouble()),
                            Count = (decimal)(100 * rand.NextDouble()),
                            Price = (decimal)(399.99 * rand.NextDouble()),
                        },
                        Sales = new SeriesBlock
                        {
                            Amount = (decimal)(100 * rand.NextDouble()),
                            Average = (decimal)(100 * rand.NextDouble()),
                            Count = 10,
                            Price = (decimal)(399.99 * rand.NextDouble()),
                        },
                        Time = new DateTime(day.Year, day.Month, day.Day, i, 0, 0),
                        Total = new SeriesBlock
                        {
                            Amount = (decimal)(100 * rand.NextDouble()),
                            Average = (decimal)(100 * rand.NextDouble()),
                            Count = 10,
                            Price = (decimal)(399.99 * rand.NextDouble()),
                        }
                    });
                }

                return result.ToArray();
            }

            /// <summary>
            /// Builds one midnight point every daysStep days starting from dayStart. Refund amounts
            /// and counts are scaled to [0, 10) and refund prices to [0, 99.99), smaller than the
            /// Sales and Total ranges.
            /// </summary>
            public static Core.Api.Cydevel.Data.Series[] GetSeriesInDaysPeriod(DateTime dayStart, DateTime dayEnd, Random rand)
            {
                var result = new List<Series>();
                // TimeSpan.Days counts whole days only and is negative when dayEnd is earlier. In
                // that case, or for a zero difference, the loop never runs and the result is an
                // empty array.
                var daysDifference = (dayEnd - dayStart).Days;
                // The step is 1 for a span of at most one day, 2 up to 60 days, and 10 beyond
                // that. For example, 7 days gives step 2 and points at offsets 0, 2, 4 and 6,
                // while 90 days gives step 10 and 9 points at offsets 0 to 80.
                var daysStep = daysDifference > 1 ? 2 : 1;
                if(daysDifference > 60)
                {
                    daysStep = 10;
                }

                // The loop stops before daysDifference, so the day dayEnd falls on gets no point
                // of its own. Each Time is dayStart plus i days, cut to midnight.
                for (int i = 0; i < daysDifference; i += daysStep)
                {
                    result.Add(new Series
                    {
                        Refunds = new SeriesBlock
                        {
                            Amount = (decimal)(10 * rand.NextDouble()),
                            Average = (decimal)(100 * rand.NextDouble()),
                            Count = (decimal)(10 * rand.NextDouble()),
                            Price = (decimal)(99.99 * rand.NextDouble()),
                        },
                        Sales = new SeriesBlock
                        {
                            Amount = (decimal)(100 * rand.NextDouble()),
                            Average = (decimal)(100 * rand.NextDouble()),
                            Count = 10,
                            Price = (decimal)(399.99 * rand.NextDouble()),
                        },
                        Time = new DateTime(dayStart.AddDays(i).Year, dayStart.AddDays(i).Month, dayStart.AddDays(i).Day, 0, 0, 0),
                        Total = new SeriesBlock
                        {
                            Amount = (decimal)(100 * rand.NextDouble()),
                            Average = (decimal)(100 * rand.NextDouble()),
                            Count = 10,
                            Price = (decimal)(399.99 * rand.NextDouble()),
                        }
                    });
                }

                return result.ToArray();
            }
        }

        public static class PaymentTypes
        {
            /// <summary>
            /// Each field is drawn separately: Refunds are scaled to [0, 100), Sales to [0, 20000)
            /// and Total to [0, 15000), so Total is not computed from Sales and Refunds. All three
            /// blocks use the same OtherPaymentType value.
            /// </summary>
            public static Core.Api.Cydevel.Data.PaymentType Get(Random rand)
            {
                return new Core.Api.Cydevel.Data.PaymentType
                {
                    Refunds = new PaymentData
                    {
                        Cash = (decimal)(100 * rand.NextDouble()),
                        Cashless = (decimal)(100 * rand.NextDouble()),
                        Other = (decimal)(100 * rand.NextDouble()),
                        OtherPaymentType = OtherPaymentType.DeliveryClub
                    },
                    Sales = new PaymentData
                    {
                        Cash = (decimal)(20000 * rand.NextDouble()),
                        Cashless = (decimal)(20000 * rand.NextDouble()),
                        Other = (decimal)(20000 * rand.NextDouble()),
                        OtherPaymentType = OtherPaymentType.DeliveryClub
                    },
                    Total = new PaymentData
                    {
                        Cash = (decimal)(15000 * rand.NextDouble()),
                        Cashless = (decimal)(15000 * rand.NextDouble()),
                        Other = (decimal)(15000 * rand.NextDouble()),
                        OtherPaymentType = OtherPaymentType.DeliveryClub
                    }
                };
            }

        }
    }
}
