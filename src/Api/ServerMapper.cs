/*
 * Maps server catalog data and per-server detail into ServerConfiguration objects, and merges the
 * catalog with locally saved preferences. FromCatalog fills every field with fixed defaults apart
 * from name, version, website and flags. FromDetail runs FromCatalog first and then adds
 * connection settings. MergeCatalogWithPrefs sorts the catalog, overlays saved connection settings
 * and favorites, then appends manual servers. No state is shared; each call builds new objects,
 * except manual entries, which are taken from prefs by reference.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CLCore.Models;

namespace CLCore.Api
{
    public static class ServerMapper
    {
        public static ServerConfiguration FromCatalog(CatalogServerDto dto)
        {
            if (dto == null)
                return null;

            // A missing, zero or negative version stays 0; checking for a positive value before
            // the cast keeps, for example, -5 from turning into 4294967291.
            uint gameVersion = 0;
            if (dto.GameVersion.HasValue && dto.GameVersion.Value > 0)
                gameVersion = (uint)dto.GameVersion.Value;

            // Hosts and ports are not set here, so a catalog-only configuration carries no
            // connection data.
            return new ServerConfiguration
            {
                Slug = dto.Slug,
                ServerName = string.IsNullOrWhiteSpace(dto.Name) ? dto.Slug : dto.Name,
                ServerVersion = gameVersion,
                // El juego corre un único Conquer.exe; el detalle del server puede
                // forzar otro nombre via "executable_name".
                ExecutableName = "Conquer.exe",
                EnableHostName = false,
                UseDirectX9 = false,
                ServerNameMemoryAddress = "0",
                ServerIcon = "Group1/server1.swf",
                Website = dto.Website,
                HasClientBuild = dto.HasClientBuild,
                IsFeatured = dto.Promotion != null && dto.Promotion.IsFeatured,
                IsManual = false,
                Group = DefaultGroup()
            };
        }

        public static ServerConfiguration FromDetail(ServerDetailDto dto)
        {
            // The detail object goes through the catalog mapping so the shared fields are filled
            // the same way.
            var server = FromCatalog(dto);
            if (server == null || dto == null)
                return server;

            server.LoginHost = dto.LoginHost;
            // An empty game host falls back to the login host, so a server with one address works
            // for both.
            server.GameHost = string.IsNullOrWhiteSpace(dto.GameHost) ? dto.LoginHost : dto.GameHost;
            // A missing port becomes 0.
            server.LoginPort = dto.LoginPort ?? 0;
            server.GamePort = dto.GamePort ?? 0;
            if (!string.IsNullOrWhiteSpace(dto.ExecutableName))
                server.ExecutableName = dto.ExecutableName;
            server.UseDirectX9 = dto.UseDx9;
            // El campo del catalog manda; fallback al current_build del detalle.
            server.HasClientBuild = dto.HasClientBuild || (dto.CurrentBuild != null && dto.CurrentBuild.IsServable);
            return server;
        }

        public static BindingList<ServerConfiguration> MergeCatalogWithPrefs(IEnumerable<CatalogServerDto> catalog, LoaderConfig prefs)
        {
            var list = new BindingList<ServerConfiguration>();
            // Records the slugs the catalog takes, so a manual entry with the same slug, in any
            // letter case, is dropped later.
            var used = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            var favoriteSlugs = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            if (prefs != null && prefs.FavoriteSlugs != null)
            {
                foreach (var slug in prefs.FavoriteSlugs)
                {
                    if (!string.IsNullOrWhiteSpace(slug))
                        favoriteSlugs.Add(slug.Trim());
                }
            }

            // If prefs hold a slug twice, the later entry wins.
            var localBySlug = new Dictionary<string, ServerConfiguration>(System.StringComparer.OrdinalIgnoreCase);
            var manuals = new List<ServerConfiguration>();
            if (prefs != null && prefs.Servers != null)
            {
                foreach (var local in prefs.Servers)
                {
                    if (local == null)
                        continue;
                    // Entries with no slug can't match the catalog, so they are treated as manual.
                    if (local.IsManual || string.IsNullOrWhiteSpace(local.Slug))
                        manuals.Add(local);
                    else
                        localBySlug[local.Slug] = local;
                }
            }

            // Featured servers come first, then higher scores. Ties keep catalog order because
            // LINQ ordering is stable.
            var ordered = (catalog ?? Enumerable.Empty<CatalogServerDto>())
                .Where(s => s != null && !string.IsNullOrWhiteSpace(s.Slug))
                .OrderByDescending(s => s.Promotion != null && s.Promotion.IsFeatured)
                .ThenByDescending(s => s.Score)
                .ToList();

            foreach (var dto in ordered)
            {
                var cfg = FromCatalog(dto);
                ServerConfiguration local;
                // Saved settings replace the catalog defaults only when they include a login host;
                // otherwise the entry keeps catalog defaults with no host.
                if (localBySlug.TryGetValue(dto.Slug, out local) && local != null && !string.IsNullOrWhiteSpace(local.LoginHost))
                {
                    cfg.LoginHost = local.LoginHost;
                    cfg.GameHost = local.GameHost;
                    cfg.LoginPort = local.LoginPort;
                    cfg.GamePort = local.GamePort;
                    if (!string.IsNullOrWhiteSpace(local.ExecutableName))
                        cfg.ExecutableName = local.ExecutableName;
                    cfg.UseDirectX9 = local.UseDirectX9;
                }
                cfg.IsFavorite = favoriteSlugs.Contains(dto.Slug);
                list.Add(cfg);
                used.Add(dto.Slug);
            }

            foreach (var manual in manuals)
            {
                // Manual entries with no slug are always kept.
                if (string.IsNullOrWhiteSpace(manual.Slug) || !used.Contains(manual.Slug))
                {
                    // Sets the flag on the prefs object itself, so the caller's saved entry
                    // changes too.
                    manual.IsManual = true;
                    list.Add(manual);
                }
            }

            return list;
        }

        /// <summary>
        /// Each call builds a new group with its own list, so configurations never share one.
        /// </summary>
        private static ServerDatGroup DefaultGroup()
        {
            return new ServerDatGroup
            {
                GroupName = "Group1",
                GroupIcon = "Group1.swf",
                Servers = new List<ServerConfiguration>()
            };
        }
    }
}
