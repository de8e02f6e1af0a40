-- Schema: one table for every [Table] entity, with the columns, types and keys its [Column]
-- attributes give. Seed: the single ticket-settings row and one staff user (PIN 1234).

CREATE TABLE `admin` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `email` varchar(255),
  `email_verified_at` timestamp NULL,
  `name` varchar(255),
  `password` varchar(255),
  `pin` varchar(45),
  `icon` varchar(245),
  `remember_token` varchar(100),
  `salt` varchar(45),
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `admin_access_tokens` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `abilities` text,
  `name` varchar(255),
  `token` varchar(200),
  `tokenable_id` bigint unsigned NOT NULL DEFAULT 0,
  `tokenable_type` varchar(255),
  `last_used_at` timestamp NULL,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `batch_histories` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `amount` decimal(10,2),
  `creditcard` decimal(10,2),
  `operator_id` int unsigned,
  `station_id` int unsigned,
  `terminal_id` int unsigned,
  `tips` decimal(10,2),
  `total` decimal(10,2),
  `transaction` int,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `batch_notifications` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `batch_id` int unsigned,
  `code` varchar(45),
  `is_read` tinyint,
  `message` text,
  `Terminal_name` varchar(45),
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `board_suppliers` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(100),
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `call_history` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `line` varchar(45),
  `name` varchar(45),
  `number` varchar(45),
  `created_at` timestamp NULL,
  `status` tinyint NOT NULL DEFAULT 0,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `clock_in_out` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `clock_in` timestamp NULL,
  `clock_out` timestamp NULL,
  `operator_id` int unsigned NOT NULL DEFAULT 0,
  `operator_name` varchar(45),
  `created_at` timestamp NULL,
  `status` tinyint NOT NULL DEFAULT 0,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `customers` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `city` varchar(45),
  `lat` varchar(45),
  `lng` varchar(45),
  `name` varchar(45),
  `email` varchar(145),
  `optional` varchar(45),
  `phone` varchar(45),
  `state` varchar(45),
  `street` varchar(45),
  `zip` varchar(45),
  `extra_fee` decimal(10,2) NOT NULL DEFAULT 0,
  `notes` varchar(245),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `driver` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `email` varchar(255),
  `email_verified_at` timestamp NULL,
  `name` varchar(255),
  `password` varchar(255),
  `phone` varchar(45),
  `salt` varchar(45),
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gift_card` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `card` varchar(45),
  `expired` date,
  `name` varchar(45),
  `phone` varchar(45),
  `pin` varchar(45),
  `created_at` timestamp NULL,
  `type` tinyint,
  `status` tinyint,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gift_card_history` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `price` decimal(10,2) NOT NULL DEFAULT 0,
  `balance` decimal(10,2) NOT NULL DEFAULT 0,
  `card` varchar(45),
  `card_id` int unsigned,
  `order_id` int unsigned,
  `payment_id` int unsigned,
  `created_at` timestamp NULL,
  `type` tinyint,
  `status` tinyint,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gift_card_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(45),
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `price` decimal(10,2) NOT NULL DEFAULT 0,
  `operator_id` int,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `language_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `ref_id` int unsigned NOT NULL DEFAULT 0,
  `form_slug` tinyint unsigned NOT NULL DEFAULT 0,
  `language` varchar(45),
  `value` varchar(245),
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `language_system_keys` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(45),
  `group` varchar(45),
  `type` varchar(45),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `language_system_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `language` int unsigned NOT NULL DEFAULT 0,
  `name` varchar(45),
  `key_id` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `languages` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `sort` int,
  `title` varchar(245),
  `default` tinyint,
  `status` tinyint,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `market_category_goods` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `index` int unsigned NOT NULL DEFAULT 0,
  `discountable` tinyint(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_addons` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `bg_color` varchar(45),
  `font_color` varchar(45),
  `font_size` varchar(45),
  `font_weight` varchar(45),
  `method` tinyint(4),
  `operation` tinyint(4),
  `name` varchar(45),
  `price` decimal(10,2),
  `sort` int unsigned,
  `status` tinyint(4),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_attributes` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `value` int unsigned NOT NULL DEFAULT 0,
  `out_of_stock` tinyint(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_categories` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `bg_color` varchar(45),
  `font_color` varchar(45),
  `font_size` varchar(45),
  `font_weight` varchar(45),
  `group_id` int unsigned,
  `icon` varchar(245),
  `name` varchar(45),
  `sort` int,
  `status` tinyint NOT NULL DEFAULT 0,
  `is_online` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_categories_to_items` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `category_id` int unsigned NOT NULL DEFAULT 0,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_category_to_modifies` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `category_id` int unsigned NOT NULL DEFAULT 0,
  `modify_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  `seleted` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_course` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `category_id` int unsigned NOT NULL DEFAULT 0,
  `name` varchar(45),
  `priority` int unsigned,
  `sort` int unsigned,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_groups` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `bg_color` varchar(45),
  `font_color` varchar(45),
  `font_size` varchar(45),
  `font_weight` varchar(45),
  `name` varchar(45),
  `icon` varchar(245),
  `sort` int,
  `is_online` tinyint NOT NULL DEFAULT 0,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_item_to_happy_hour` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL,
  `happy_hour_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`, `item_id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_item_to_modifies` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `modify_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  `seleted` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_item_to_printers` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `printer_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_item_to_sections` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `section_id` int unsigned NOT NULL DEFAULT 0,
  `max` int unsigned,
  `min` int unsigned,
  `repeats` tinyint,
  `sort` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_item_variants` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `name` varchar(45),
  `price` decimal(10,2),
  `sort` int unsigned,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_items` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(145),
  `bg_color` varchar(45),
  `description` varchar(245),
  `is_online` tinyint NOT NULL DEFAULT 0,
  `is_discountable` tinyint,
  `font_color` varchar(45),
  `font_size` varchar(45),
  `font_weight` varchar(45),
  `has_variants` tinyint(4),
  `icon` varchar(245),
  `item_code` varchar(45),
  `item_type` tinyint unsigned,
  `is_modifiable` tinyint,
  `price` decimal(10,2) unsigned,
  `cost` decimal(10,2),
  `recommend` tinyint,
  `short_words` varchar(45),
  `supplier` int,
  `sort` int,
  `spicy` tinyint,
  `out_of_stock` tinyint,
  `status` tinyint,
  `tare` int,
  `tax` varchar(255),
  `is_taxable` tinyint unsigned,
  `type` tinyint NOT NULL DEFAULT 0,
  `item_style` tinyint unsigned NOT NULL DEFAULT 0,
  `menu_type` int unsigned,
  `is_inventory` tinyint NOT NULL DEFAULT 0,
  `is_ebt` tinyint NOT NULL DEFAULT 0,
  `is_check_id` tinyint NOT NULL DEFAULT 0,
  `quantity` int NOT NULL DEFAULT 0,
  `force_modify` tinyint NOT NULL DEFAULT 0,
  `is_tax_free` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_recommends` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(100),
  `category_id` int unsigned NOT NULL DEFAULT 0,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `status` int NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_section_items` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `bg_color` varchar(45),
  `font_color` varchar(45),
  `font_size` varchar(45),
  `font_weight` varchar(45),
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `max` int,
  `min` int,
  `multiple_select` tinyint unsigned,
  `price` decimal(10,2),
  `price_active` tinyint NOT NULL DEFAULT 0,
  `repeats` tinyint(4),
  `section_id` int unsigned,
  `sort` int,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_section_modifies` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `bg_color` varchar(45),
  `font_color` varchar(45),
  `font_size` varchar(45),
  `font_weight` varchar(45),
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `max` int,
  `min` int,
  `multiple_select` tinyint unsigned,
  `price` decimal(10,2),
  `price_active` tinyint NOT NULL DEFAULT 0,
  `repeats` tinyint(4),
  `section_id` int unsigned,
  `sort` int,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_sections` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `bg_color` varchar(45),
  `font_color` varchar(45),
  `font_size` varchar(45),
  `font_weight` varchar(45),
  `name` varchar(45),
  `sort` int,
  `notes` varchar(245),
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_spicy_levels` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `level` int unsigned NOT NULL DEFAULT 0,
  `status` int NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `menu_taxes` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(45),
  `type` int unsigned NOT NULL DEFAULT 0,
  `method` int unsigned NOT NULL DEFAULT 0,
  `value` int unsigned NOT NULL DEFAULT 0,
  `is_global` int NOT NULL DEFAULT 0,
  `description` varchar(245),
  `sort` int unsigned NOT NULL DEFAULT 0,
  `status` int NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `modify_categories` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `bg_color` varchar(45),
  `font_color` varchar(45),
  `font_size` varchar(45),
  `font_weight` varchar(45),
  `name` varchar(45),
  `sort` int,
  `status` tinyint(4),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `modify_item_to_printers` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `printer_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `modify_items` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `bg_color` varchar(45),
  `category_id` int unsigned,
  `description` varchar(245),
  `item_type` tinyint,
  `discountable` tinyint(4),
  `font_color` varchar(45),
  `font_size` varchar(45),
  `font_weight` varchar(45),
  `icon` varchar(245),
  `name` varchar(45),
  `price` decimal(10,2),
  `print` tinyint(4),
  `sort` int unsigned,
  `status` tinyint,
  `taxable` tinyint(4),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `online_order_items` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(45),
  `notes` varchar(145),
  `order_id` int unsigned,
  `price` decimal(10,2),
  `quantity` smallint,
  `se_name` varchar(45),
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `online_order_modifies` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned,
  `name` varchar(45),
  `price` decimal(10,2),
  `quantity` smallint,
  `se_name` varchar(45),
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `online_order_payments` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cdp` decimal(10,2) NOT NULL DEFAULT 0,
  `delivery_fee` decimal(10,2),
  `discount` decimal(10,2) NOT NULL DEFAULT 0,
  `discount_tag` varchar(45),
  `notes` varchar(245),
  `operator_id` int unsigned,
  `station` int,
  `terminal` int NOT NULL DEFAULT 0,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `table_id` int unsigned NOT NULL DEFAULT 0,
  `split_id` int unsigned NOT NULL DEFAULT 0,
  `payment_method` smallint NOT NULL DEFAULT 0,
  `extral_type` smallint NOT NULL DEFAULT 0,
  `service_fee` decimal(10,2),
  `type` tinyint unsigned NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `tax` decimal(10,2) NOT NULL DEFAULT 0,
  `tips` decimal(10,2) NOT NULL DEFAULT 0,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `paid` decimal(10,2) NOT NULL DEFAULT 0,
  `change` decimal(10,2) NOT NULL DEFAULT 0,
  `batch_id` int unsigned NOT NULL DEFAULT 0,
  `auth_code` varchar(45),
  `ref_num` varchar(45),
  `card_num` varchar(45),
  `card_type` varchar(45),
  `card_tag` text,
  `approved_amount` decimal(10,2) NOT NULL DEFAULT 0,
  `signature` varchar(245),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `online_orders` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `alltotal` decimal(10,2),
  `amount` decimal(10,2),
  `cdp` varchar(245),
  `cdp_total` decimal(10,2) NOT NULL DEFAULT 0,
  `order_date` timestamp NULL,
  `order_type` varchar(45),
  `orderid` varchar(145),
  `paid` decimal(10,2),
  `discount` decimal(10,2) NOT NULL DEFAULT 0,
  `payid` varchar(255),
  `payment_method` varchar(245),
  `service` varchar(245),
  `shipping` decimal(10,2) NOT NULL DEFAULT 0,
  `subtotal` decimal(10,2) NOT NULL DEFAULT 0,
  `tax` decimal(10,2) NOT NULL DEFAULT 0,
  `tax_fees` decimal(10,2),
  `tips` decimal(10,2) NOT NULL DEFAULT 0,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `quantity` smallint NOT NULL DEFAULT 0,
  `customer` tinytext,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `order_item_taxs` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned,
  `ref_id` int unsigned,
  `tax` decimal(10,5),
  `tax_id` int unsigned,
  `tax_rate` decimal(10,5),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `order_items` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `course` int NOT NULL DEFAULT 0,
  `is_discountable` tinyint,
  `discount` decimal(10,2) NOT NULL DEFAULT 0,
  `discount_tag` varchar(245),
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `item_name` varchar(145),
  `type` tinyint NOT NULL DEFAULT 0,
  `item_type` tinyint,
  `item_style` tinyint unsigned NOT NULL DEFAULT 0,
  `menu_type` int unsigned,
  `kds_status` tinyint,
  `printer` varchar(45),
  `togo` tinyint,
  `notes` varchar(245),
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `price` decimal(10,2) NOT NULL DEFAULT 0,
  `unit_price` decimal(10,2) NOT NULL DEFAULT 0,
  `regular_price` decimal(10,2),
  `tax` decimal(10,2) NOT NULL DEFAULT 0,
  `tax_rate` decimal(10,2),
  `quantity` int NOT NULL DEFAULT 0,
  `scheduled_send` tinyint NOT NULL DEFAULT 0,
  `scheduled_time` timestamp NULL,
  `seat` int,
  `sort` int unsigned,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `underline` tinyint,
  `tax_include` tinyint,
  `force_modify` tinyint NOT NULL DEFAULT 0,
  `is_ebt` tinyint NOT NULL DEFAULT 0,
  `is_tax_free` tinyint NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `station_id` int unsigned NOT NULL DEFAULT 0,
  `transaction_group_id` bigint unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `order_items_additionals` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `extra_id` int,
  `item_name` varchar(145),
  `item_type` tinyint,
  `item_property` tinyint,
  `tag` varchar(245),
  `tag_method` tinyint,
  `tag_price` decimal(10,2),
  `notes` varchar(245),
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `parent_id` int unsigned NOT NULL DEFAULT 0,
  `price` decimal(10,2) NOT NULL DEFAULT 0,
  `regular_price` decimal(10,2),
  `quantity` int NOT NULL DEFAULT 0,
  `sort` int unsigned,
  `tax` decimal(10,2),
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `printer` varchar(45),
  `underline` tinyint unsigned,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `order_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cdp` decimal(10,2) NOT NULL DEFAULT 0,
  `check_in` datetime,
  `check_out` datetime,
  `customer_id` int unsigned,
  `customer_tag` varchar(45),
  `customer_address` varchar(245),
  `notes` varchar(255),
  `private_notes` varchar(255),
  `estimate` varchar(245),
  `operator_id` int unsigned NOT NULL DEFAULT 0,
  `driver` int NOT NULL DEFAULT 0,
  `order_type` smallint NOT NULL DEFAULT 0,
  `order_type_with_tax` tinyint NOT NULL DEFAULT 0,
  `platform` int unsigned,
  `seats` smallint,
  `server_tag` varchar(45),
  `delivery_fee` decimal(10,2) NOT NULL DEFAULT 0,
  `service_fee` decimal(10,2) NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `send_status` tinyint NOT NULL DEFAULT 0,
  `payment_status` tinyint NOT NULL DEFAULT 0,
  `ebt_item_total` decimal(10,2) NOT NULL DEFAULT 0,
  `ebt_paid` decimal(10,2) NOT NULL DEFAULT 0,
  `duty_free` tinyint NOT NULL DEFAULT 0,
  `ebt_total` decimal(10,2) NOT NULL DEFAULT 0,
  `subtotal` decimal(10,2) NOT NULL DEFAULT 0,
  `table_id` int unsigned,
  `table_tag` varchar(45),
  `zone` int,
  `tax` decimal(10,2) NOT NULL DEFAULT 0,
  `adjust_fee` decimal(10,2) NOT NULL DEFAULT 0,
  `ticket_num` varchar(245),
  `tips` decimal(10,2) NOT NULL DEFAULT 0,
  `gratuity` decimal(10,2) NOT NULL DEFAULT 0,
  `is_manual_gratuity` tinyint NOT NULL DEFAULT 0,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `order_discount` decimal(10,2) NOT NULL DEFAULT 0,
  `order_discount_tag` varchar(245),
  `item_discount` decimal(10,2) NOT NULL DEFAULT 0,
  `station` varchar(45),
  `station_id` int unsigned NOT NULL DEFAULT 0,
  `is_split` tinyint NOT NULL DEFAULT 0,
  `print` tinyint NOT NULL DEFAULT 0,
  `checklist` tinyint NOT NULL DEFAULT 0,
  `packer` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  `locked` varchar(20),
  `payment_method` smallint NOT NULL DEFAULT 0,
  `card_number` varchar(45),
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `order_payments` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cdp` decimal(10,2) NOT NULL DEFAULT 0,
  `delivery_fee` decimal(10,2) NOT NULL DEFAULT 0,
  `discount` decimal(10,2) NOT NULL DEFAULT 0,
  `discount_tag` varchar(45),
  `notes` varchar(245),
  `operator_id` int unsigned,
  `station` int,
  `terminal` int NOT NULL DEFAULT 0,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `transaction_group_id` bigint unsigned NOT NULL DEFAULT 0,
  `table_id` int unsigned NOT NULL DEFAULT 0,
  `split_id` int unsigned NOT NULL DEFAULT 0,
  `payment_method` smallint NOT NULL DEFAULT 0,
  `extral_type` smallint NOT NULL DEFAULT 0,
  `service_fee` decimal(10,2),
  `type` tinyint unsigned NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `tax` decimal(10,2) NOT NULL DEFAULT 0,
  `tips` decimal(10,2) NOT NULL DEFAULT 0,
  `gratuity` decimal(10,2) NOT NULL DEFAULT 0,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `paid` decimal(10,2) NOT NULL DEFAULT 0,
  `change` decimal(10,2) NOT NULL DEFAULT 0,
  `batch_id` int unsigned NOT NULL DEFAULT 0,
  `auth_code` varchar(45),
  `ref_num` varchar(45),
  `card_num` varchar(45),
  `card_type` varchar(45),
  `card_holder` varchar(45),
  `card_tag` text,
  `approved_amount` decimal(10,2) NOT NULL DEFAULT 0,
  `balance` decimal(10,2) NOT NULL DEFAULT 0,
  `signature` varchar(245),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  `adjust_fee` decimal(10,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `order_queues` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `order_id` bigint unsigned NOT NULL DEFAULT 0,
  `displayer_id` int unsigned NOT NULL DEFAULT 0,
  `ticket_num` varchar(45),
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `order_scheduled` (
  `order_id` int unsigned NOT NULL,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`order_id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `order_split_items` (
  `order_id` int unsigned NOT NULL,
  `order_item_id` int unsigned NOT NULL,
  `split_id` int unsigned NOT NULL,
  `split_total` int unsigned,
  `quantity` int NOT NULL DEFAULT 0,
  `amount` decimal(10,2),
  `type` tinyint,
  `splits` int unsigned,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`order_id`, `order_item_id`, `split_id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `order_splits` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `order_type` smallint NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `customer_id` int unsigned,
  `customer_tag` varchar(45),
  `customer_address` varchar(245),
  `subtotal` decimal(10,2) NOT NULL DEFAULT 0,
  `adjust_fee` decimal(10,2) NOT NULL DEFAULT 0,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `platform` int unsigned,
  `order_discount` decimal(10,2) NOT NULL DEFAULT 0,
  `order_discount_tag` varchar(245),
  `item_discount` decimal(10,2) NOT NULL DEFAULT 0,
  `item_split` int unsigned,
  `tax` decimal(10,2) NOT NULL DEFAULT 0,
  `tax_adjust` decimal(10,2) NOT NULL DEFAULT 0,
  `delivery_fee` decimal(10,2) NOT NULL DEFAULT 0,
  `service_fee` decimal(10,2) NOT NULL DEFAULT 0,
  `tips` decimal(10,2) NOT NULL DEFAULT 0,
  `cdp` decimal(10,2) NOT NULL DEFAULT 0,
  `gratuity` decimal(10,2) NOT NULL DEFAULT 0,
  `notes` varchar(245),
  `splited_ticket` varchar(45),
  `order_type_with_tax` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `order_thirdparty_payments` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `amount` decimal(10,2),
  `order_id` bigint unsigned NOT NULL DEFAULT 0,
  `payment_id` int unsigned NOT NULL DEFAULT 0,
  `reference_id` varchar(100),
  `response_data` text,
  `split_id` int unsigned,
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `order_void_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `type` tinyint NOT NULL DEFAULT 0,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `order_item_id` int unsigned NOT NULL DEFAULT 0,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `quantity` int NOT NULL DEFAULT 0,
  `operator_id` int unsigned,
  `notes` varchar(245),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `payment_refund_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `approved_amount` varchar(45) NOT NULL DEFAULT 0,
  `auth_code` varchar(45),
  `card_num` varchar(45),
  `card_type` varchar(45),
  `notes` varchar(245),
  `operator_id` int unsigned,
  `payment_id` int unsigned,
  `payment_method` smallint,
  `ref_num` varchar(45),
  `station` int,
  `status` tinyint,
  `terminal` int,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `payment_void_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `approved_amount` varchar(45) NOT NULL DEFAULT 0,
  `auth_code` varchar(45),
  `card_num` varchar(45),
  `card_type` varchar(45),
  `notes` varchar(245),
  `operator_id` int unsigned,
  `payment_id` int unsigned,
  `payment_method` smallint,
  `ref_num` varchar(45),
  `station` int,
  `status` tinyint,
  `terminal` int,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `personal_access_tokens` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `abilities` text,
  `name` varchar(255),
  `token` varchar(200),
  `tokenable_id` bigint unsigned NOT NULL DEFAULT 0,
  `tokenable_type` varchar(255),
  `last_used_at` timestamp NULL,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `platform_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(45),
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `promotion_happy_hour_list` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `type` tinyint NOT NULL DEFAULT 0,
  `title` varchar(45),
  `options` varchar(45),
  `rate` varchar(45),
  `start_time` time,
  `end_time` time,
  `sort` int unsigned,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `reservation` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `adult` smallint,
  `children` smallint,
  `highchair` smallint,
  `name` varchar(100),
  `notes` varchar(245),
  `phone` varchar(45),
  `reserve_time` datetime,
  `wheelchair` smallint,
  `created_at` timestamp NULL,
  `status` smallint NOT NULL DEFAULT 0,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_cash_drawer_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `device_model` varchar(45),
  `name` varchar(45),
  `permission` json,
  `printer` int unsigned,
  `sort` int,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_cash_history` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `balance` decimal(10,2) NOT NULL DEFAULT 0,
  `payto` varchar(245),
  `notes` varchar(245),
  `type` tinyint,
  `status` tinyint NOT NULL DEFAULT 0,
  `transaction_group_id` bigint unsigned NOT NULL DEFAULT 0,
  `operator_id` int unsigned NOT NULL DEFAULT 0,
  `station_id` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_config_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `section` varchar(45),
  `title` varchar(45),
  `sort` int NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_config_options` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `notes` tinytext,
  `parent_id` int unsigned,
  `title` varchar(45),
  `type` int,
  `value` varchar(245),
  `option` text,
  `sort` int NOT NULL DEFAULT 0,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_discount_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(45),
  `rate` varchar(45),
  `sort` int unsigned,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_distance_fee` (
  `id` int NOT NULL AUTO_INCREMENT,
  `start` float,
  `end` float,
  `price` decimal(10,2),
  `status` tinyint,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_gratuity_fee` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `type` tinytext,
  `name` varchar(45),
  `rate` varchar(45),
  `sort` int unsigned,
  `status` tinyint,
  `quantity` int NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_kiosk_images` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `type` tinyint,
  `title` varchar(45),
  `image` varchar(245),
  `sort` int unsigned,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_lottery_history` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `balance` decimal(10,2) NOT NULL DEFAULT 0,
  `payto` varchar(245),
  `notes` varchar(245),
  `status` tinyint NOT NULL DEFAULT 0,
  `type` tinyint,
  `operator_id` int unsigned NOT NULL DEFAULT 0,
  `station_id` int unsigned NOT NULL DEFAULT 0,
  `transaction_group_id` bigint unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_menu_type` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(45),
  `sort` int unsigned,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_order_displayers` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `order_type` varchar(245),
  `sort` int,
  `title` varchar(245),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_printer_formats` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(45),
  `key` tinytext,
  `notes` tinytext,
  `parent_id` int unsigned NOT NULL DEFAULT 0,
  `type` tinyint NOT NULL DEFAULT 0,
  `alignment` tinyint unsigned NOT NULL DEFAULT 0,
  `fontsize` int NOT NULL DEFAULT 0,
  `fontsize_extra` int NOT NULL DEFAULT 0,
  `fontstyle` tinyint unsigned,
  `height` int NOT NULL DEFAULT 0,
  `offset` float NOT NULL DEFAULT 0,
  `width` float NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  `owner` tinyint NOT NULL DEFAULT 0,
  `sort` int NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `group_height` int NOT NULL DEFAULT 0,
  `group_line` tinyint NOT NULL DEFAULT 0,
  `padfix` int NOT NULL DEFAULT 0,
  `content_warp_fix` int NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_printer_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `format_id` int unsigned,
  `ip` varchar(45),
  `title` varchar(45),
  `printer_name` varchar(45),
  `model` varchar(45),
  `paper_size` double NOT NULL DEFAULT 0,
  `sort` int unsigned,
  `type` tinyint unsigned NOT NULL DEFAULT 0,
  `com_type` tinyint unsigned,
  `package` varchar(45),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_printer_templates` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(45),
  `type` tinyint,
  `copies` tinyint unsigned NOT NULL DEFAULT 0,
  `copies_style` tinyint unsigned NOT NULL DEFAULT 0,
  `owner` tinyint unsigned NOT NULL DEFAULT 0,
  `sort` int NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `language` varchar(45),
  `separate` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_screen_images` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `type` tinyint,
  `title` varchar(45),
  `image` varchar(245),
  `sort` int unsigned,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_service_fee` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(45),
  `rate` varchar(45),
  `sort` int unsigned,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_station_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `caller_id` tinyint,
  `is_menu_pagination` tinyint,
  `cash_drawer` int unsigned NOT NULL DEFAULT 0,
  `name` varchar(45),
  `receipt_printer` int unsigned,
  `checklist_printer` int unsigned,
  `serial_number` varchar(145),
  `payment_method` varchar(245),
  `dashboard` varchar(245),
  `takeorder` varchar(245),
  `order_displayer` varchar(245),
  `terminal` int unsigned,
  `payment_template` int unsigned,
  `checklist_template` int unsigned,
  `sort` int unsigned,
  `day_start` varchar(20),
  `day_end` varchar(20),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  `modify_list_col` smallint NOT NULL DEFAULT 0,
  `modify_col` smallint NOT NULL DEFAULT 0,
  `modify_row` smallint NOT NULL DEFAULT 0,
  `item_col` smallint NOT NULL DEFAULT 0,
  `is_master` tinyint,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_station_lists_to_menu_category` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `category_id` int unsigned NOT NULL DEFAULT 0,
  `station_id` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_station_options` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `notes` tinytext,
  `station_id` int unsigned,
  `title` varchar(45),
  `type` int,
  `value` varchar(245),
  `sort` int NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_tax_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(45),
  `rate` varchar(45),
  `scope` varchar(145),
  `sort` int unsigned,
  `tax_include` tinyint,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_terminal_lists` (
  `id` int NOT NULL AUTO_INCREMENT,
  `additional` varchar(45),
  `communication_type` varchar(45),
  `ip` varchar(45),
  `serial_port` varchar(45),
  `baud_rate` varchar(45),
  `time_out` varchar(45),
  `manufacturer` varchar(45),
  `model` varchar(45),
  `name` varchar(45),
  `mid` varchar(100),
  `pinpad_signature` tinyint(4),
  `pinpad_tip_adjustment` tinyint(4),
  `port` varchar(45),
  `format_id` int unsigned,
  `sort` int,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_tickets` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `current_number` int unsigned NOT NULL DEFAULT 0,
  `init_number` int unsigned NOT NULL DEFAULT 0,
  `reset_time` timestamp NULL,
  `batch_time` timestamp NULL,
  `is_crossing` tinyint NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_tips_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(45),
  `rate` varchar(45),
  `sort` int unsigned,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_virtual_credit` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(45),
  `sort` int unsigned,
  `status` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `setting_warehouse_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned,
  `item_name` varchar(45),
  `item_code` varchar(45),
  `notes` varchar(245),
  `quantity` int,
  `status` tinyint,
  `type` tinyint,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `system_button_custom_action` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `background` varchar(45),
  `font_color` varchar(45),
  `font_size` smallint,
  `icon` varchar(145),
  `permission` varchar(45),
  `slug_key` varchar(45),
  `sort` int,
  `url` varchar(145),
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `system_button_custom_operation` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `background` varchar(45),
  `font_color` varchar(45),
  `font_size` smallint,
  `icon` varchar(145),
  `permission` varchar(45),
  `slug_key` varchar(45),
  `sort` int,
  `url` varchar(145),
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `system_dashboard_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `background` varchar(45),
  `font_color` varchar(45),
  `font_size` smallint,
  `icon` varchar(145),
  `permission` varchar(45),
  `slug_key` varchar(45),
  `sort` int,
  `url` varchar(145),
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `system_order_type` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `type` tinyint,
  `duty_free` tinyint,
  `notes` varchar(245),
  `scope` varchar(145) NOT NULL DEFAULT 0,
  `is_print` tinyint NOT NULL DEFAULT 0,
  `slug` varchar(45),
  `sort` int,
  `status` tinyint,
  `title` varchar(45),
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `system_order_type_to_menu_category` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `category_id` int unsigned NOT NULL DEFAULT 0,
  `order_type_id` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `system_permissions` (
  `id` int NOT NULL AUTO_INCREMENT,
  `cid` int NOT NULL DEFAULT 0,
  `group` tinyint unsigned NOT NULL DEFAULT 0,
  `http_method` varchar(255),
  `http_path` text,
  `name` varchar(50),
  `slug` varchar(50),
  `sort` int,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `system_role_permissions` (
  `role_id` int NOT NULL DEFAULT 0,
  `permission_id` int NOT NULL DEFAULT 0,
  `http_method` varchar(255),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `system_role_users` (
  `role_id` int NOT NULL DEFAULT 0,
  `user_id` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `system_roles` (
  `id` int NOT NULL AUTO_INCREMENT,
  `name` varchar(50),
  `slug` varchar(50),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `system_third_party_payments` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `api` varchar(245),
  `notes` varchar(45),
  `parameters` text,
  `status` tinyint,
  `title` varchar(45),
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `system_user_permissions` (
  `permission_id` int NOT NULL DEFAULT 0,
  `user_id` int NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `system_void_notes` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `note` varchar(245),
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `users` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `email` varchar(255),
  `email_verified_at` timestamp NULL,
  `name` varchar(255),
  `password` varchar(255),
  `pin` varchar(45),
  `icon` varchar(245),
  `remember_token` varchar(100),
  `barcode` varchar(45),
  `salt` varchar(45),
  `sort` int unsigned,
  `punch` int unsigned NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `zone_table_reserve` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `start_time` timestamp NULL,
  `end_time` timestamp NULL,
  `notes` varchar(245),
  `status` tinyint,
  `table_id` int unsigned,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `zone_tables` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `background` varchar(45),
  `bg_color` varchar(45),
  `font_color` varchar(45),
  `height` float unsigned,
  `is_decoration` tinyint unsigned,
  `name` varchar(45),
  `position_x` double,
  `position_y` double,
  `seats` tinyint unsigned,
  `shape` varchar(45),
  `width` float unsigned,
  `zone_id` int unsigned,
  `table_status` tinyint unsigned NOT NULL DEFAULT 0,
  `status` tinyint unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `zones` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `background` varchar(45),
  `bg_color` varchar(45),
  `font_color` varchar(45),
  `height` float,
  `name` varchar(45),
  `sort` int unsigned NOT NULL DEFAULT 0,
  `status` tinyint,
  `width` float,
  `created_at` timestamp NULL,
  `updated_at` timestamp NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

INSERT INTO `setting_tickets` (`id`, `current_number`, `init_number`, `reset_time`, `batch_time`, `is_crossing`)
VALUES (1, 0, 1, CURRENT_DATE + INTERVAL 1 DAY + INTERVAL 4 HOUR, CURRENT_DATE + INTERVAL 1 DAY + INTERVAL 3 HOUR, 0);

INSERT INTO `users` (`id`, `name`, `pin`, `sort`, `status`, `created_at`, `updated_at`)
VALUES (1, 'Admin', '1234', 1, 1, NOW(), NOW());

INSERT INTO `setting_config_options` (`title`, `value`, `option`, `status`)
VALUES ('CDP', '0', 'false', 0), ('receiptList', '', NULL, 0), ('checkList', '', NULL, 0);
